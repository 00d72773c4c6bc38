/*
 * Covers the message-center tile's registry helpers. GetLaunchPath reads an install value, and the
 * message model loads messages from HKLM and saves per-user policies under HKCU. Dispose deletes
 * the three trees the tests may write. The policy test runs load, change, save, then reload
 * through a new engine, so it checks what reached the registry.
 */
using System;
using System.Collections;
using Evritra.MCP.Core.Engine;
using Evritra.MCP.Core.Message;
using Evritra.SimpleTapAddOns.MessageCenterPlus;
using Evritra.SimpleTapAddOns.MessageCenterPlus.Model;
using Microsoft.Win32;
using Xunit;

namespace SimpleTap.Tests
{
    /// <summary>
    /// The message-center tile's install check and its message model, on registry data each test
    /// writes and removes again (messages under HKLM, policies under HKCU, as the MCP registry keeps
    /// them).
    /// </summary>
    public class MessageCenterPlusTests : IDisposable
    {
        /// <summary>
        /// This key sits under a test-only path; GetLaunchPath takes any key path and value name.
        /// </summary>
        private const string InstallKey = @"Software\SimpleTapTests\MessageCenterPlus";
        private const string MessagesKey = @"Software\Evritra\MessageCenterPlus\Messages";
        private const string PoliciesKey = @"Software\Evritra\MessageCenterPlus\Policies";

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(InstallKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(MessagesKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(PoliciesKey, false);
        }

        [Fact]
        public void LaunchPathIsTheInstallFolderOrEmpty()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstallKey))
            {
                key.SetValue("InstallDir", @"C:\Program Files\MCP");
            }
            RegistryInfo info = new RegistryInfo();

            Assert.Equal(@"C:\Program Files\MCP", info.GetLaunchPath(InstallKey, "InstallDir"));
            // A missing value gives an empty string, not null.
            Assert.Equal(string.Empty, info.GetLaunchPath(InstallKey, "Absent"));
        }

        /// <summary>
        /// Each message is a subkey of Messages, named by its id, with its text in a "Text" value.
        /// </summary>
        private static void AddMessage(string id, string text)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(MessagesKey + @"\" + id))
            {
                key.SetValue("Text", text);
            }
        }

        [Fact]
        public void SavedPolicyIsReadBackThroughANewEngine()
        {
            AddMessage("m1", "Backup finished");
            AddMessage("m2", "Update available");
            // m_engine is static and shared by every model instance. Assigning a new engine keeps
            // messages cached by an earlier test out of this one.
            MessagecenterplusMessage.m_engine = new CMessageEngine();
            MessagecenterplusMessage model = new MessagecenterplusMessage();

            ArrayList messages = model.GetMessages();

            // The test expects messages in the order m1, m2.
            Assert.Equal(new[] { "Backup finished", "Update available" }, new[] { ((CMessage)messages[0]).Text, ((CMessage)messages[1]).Text });
            DateTime shown = new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Local);
            // The policy for McpUser is changed and then handed back through AddPolicy before
            // SaveMessages writes the list.
            CMessagePolicy policy = ((CMessage)messages[0]).GetPolicy(CMessage.McpUser);
            policy.DoNotShowAgain = true;
            policy.LastShown = shown;
            ((CMessage)messages[0]).AddPolicy(policy);
            model.SaveMessages(messages);

            // A second fresh engine forces the reread to come from the registry instead of the
            // objects already in memory.
            MessagecenterplusMessage.m_engine = new CMessageEngine();
            ArrayList reread = new MessagecenterplusMessage().GetMessages();

            CMessagePolicy saved = ((CMessage)reread[0]).GetPolicy(CMessage.McpUser);
            Assert.True(saved.DoNotShowAgain);
            Assert.Equal(shown, saved.LastShown);
            CMessagePolicy untouched = ((CMessage)reread[1]).GetPolicy(CMessage.McpUser);
            Assert.False(untouched.DoNotShowAgain);
            // A message that never had a policy saved reads back with DoNotShowAgain false and
            // LastShown null.
            Assert.Null(untouched.LastShown);
        }
    }
}
