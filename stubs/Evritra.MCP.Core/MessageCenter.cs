/*
 * STAND-IN for Message Center Plus (Evritra.MCP.Core), holding only what the message-center tile
 * calls. The engine keeps the messages under HKLM\Software\Evritra\MessageCenterPlus\Messages, one
 * subkey per message (values Text and HideDoNotShow), and each user's policies under
 * HKCU\Software\Evritra\MessageCenterPlus\Policies\<message>\<user> (values LastShown and
 * DoNotShowAgain); it saves the policies it is handed back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Evritra.MCP.Core.Message;
using Evritra.MCP.Core.MessageControl;
using Microsoft.Win32;

namespace Evritra.MCP.Core.Message
{
    /// <summary>One user's handling of a message.</summary>
    public class CMessagePolicy
    {
        public CMessagePolicy(string user)
        {
            User = user;
        }

        public string User { get; private set; }

        /// <summary>When the user last saw the message; null while it is new.</summary>
        public DateTime? LastShown { get; set; }

        public bool DoNotShowAgain { get; set; }
    }

    /// <summary>A message and its users' policies.</summary>
    public class CMessage
    {
        private readonly Dictionary<string, CMessagePolicy> m_policies = new Dictionary<string, CMessagePolicy>();

        public CMessage(string id, string text)
        {
            Id = id;
            Text = text;
        }

        /// <summary>The user the tile runs for.</summary>
        public static string McpUser
        {
            get { return Environment.UserName; }
        }

        public string Id { get; private set; }

        /// <summary>The text the message shows.</summary>
        public string Text { get; private set; }

        /// <summary>True when the message offers no dismissing.</summary>
        public bool HideDoNotShow { get; set; }

        internal IEnumerable<CMessagePolicy> Policies
        {
            get { return m_policies.Values; }
        }

        /// <summary>The user's policy; a new one, not yet added, when the user has none.</summary>
        public CMessagePolicy GetPolicy(string user)
        {
            CMessagePolicy policy;
            return m_policies.TryGetValue(user, out policy) ? policy : new CMessagePolicy(user);
        }

        /// <summary>Adds the policy, replacing the one its user had.</summary>
        public void AddPolicy(CMessagePolicy policy)
        {
            m_policies[policy.User] = policy;
        }
    }
}

namespace Evritra.MCP.Core.MessageControl
{
    /// <summary>A Windows Forms control that shows the text of its current message.</summary>
    public class CMessageControl : Label
    {
        private CMessage m_currentMessage;

        public CMessage CurrentMessage
        {
            get { return m_currentMessage; }
            set
            {
                m_currentMessage = value;
                Text = value == null ? string.Empty : value.Text;
            }
        }
    }
}

namespace Evritra.MCP.Core.Engine
{
    /// <summary>Loads the messages and saves the users' policies.</summary>
    public class CMessageEngine
    {
        private const string MessagesKey = @"Software\Evritra\MessageCenterPlus\Messages";
        private const string PoliciesKey = @"Software\Evritra\MessageCenterPlus\Policies";

        public static CMessageControl CreateMessageControl()
        {
            return new CMessageControl();
        }

        /// <summary>Every message, in the order of their keys, with the policies saved for it.</summary>
        public ArrayList GetAllMessages()
        {
            ArrayList messages = new ArrayList();
            using (RegistryKey messagesKey = Registry.LocalMachine.OpenSubKey(MessagesKey))
            {
                if (messagesKey == null)
                {
                    return messages;
                }
                string[] ids = messagesKey.GetSubKeyNames();
                Array.Sort(ids, StringComparer.OrdinalIgnoreCase);
                foreach (string id in ids)
                {
                    using (RegistryKey messageKey = messagesKey.OpenSubKey(id))
                    {
                        CMessage message = new CMessage(id, (string)messageKey.GetValue("Text", string.Empty));
                        message.HideDoNotShow = Convert.ToInt32(messageKey.GetValue("HideDoNotShow", 0)) != 0;
                        LoadPolicies(message);
                        messages.Add(message);
                    }
                }
            }
            return messages;
        }

        private static void LoadPolicies(CMessage message)
        {
            using (RegistryKey policiesKey = Registry.CurrentUser.OpenSubKey(PoliciesKey + @"\" + message.Id))
            {
                if (policiesKey == null)
                {
                    return;
                }
                foreach (string user in policiesKey.GetSubKeyNames())
                {
                    using (RegistryKey userKey = policiesKey.OpenSubKey(user))
                    {
                        CMessagePolicy policy = new CMessagePolicy(user);
                        string lastShown = (string)userKey.GetValue("LastShown", string.Empty);
                        if (lastShown.Length > 0)
                        {
                            policy.LastShown = DateTime.Parse(lastShown, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                        }
                        policy.DoNotShowAgain = Convert.ToInt32(userKey.GetValue("DoNotShowAgain", 0)) != 0;
                        message.AddPolicy(policy);
                    }
                }
            }
        }

        /// <summary>Saves the policies of the given messages.</summary>
        public void SaveMessages(ArrayList messages)
        {
            foreach (CMessage message in messages)
            {
                foreach (CMessagePolicy policy in message.Policies)
                {
                    using (RegistryKey userKey = Registry.CurrentUser.CreateSubKey(PoliciesKey + @"\" + message.Id + @"\" + policy.User))
                    {
                        userKey.SetValue("LastShown", policy.LastShown.HasValue
                            ? policy.LastShown.Value.ToString("o", CultureInfo.InvariantCulture) : string.Empty);
                        userKey.SetValue("DoNotShowAgain", policy.DoNotShowAgain ? 1 : 0, RegistryValueKind.DWord);
                    }
                }
            }
        }
    }
}
