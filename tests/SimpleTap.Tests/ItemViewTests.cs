/*
 * Checks two things the media list control depends on. One is RegistryScanWrapper storing a sort
 * setting under HKCU and reading it back. The other is CoverFlowComparer ordering items by title
 * in either direction. The extern alias gives access to the CoverListView assembly's types under
 * their own namespaces. The constructor creates the add-on key without its Settings subkey, and
 * Dispose deletes the whole tree. The wrapper's SetValue, GetData and CloseSubKey take no key, so
 * they must come between an open or create call and CloseSubKey.
 */
extern alias CoverListView;

using System.Collections.Generic;
using System.Linq;
using CoverListView::CoverListViewTV;
using CoverListView::Evritra.SimpleTapAddOns.MSOfficeNS;
using MediaSourcesTV;
using Microsoft.Win32;
using Xunit;

namespace SimpleTap.Tests
{
    /// <summary>
    /// What the media list control rests on: the sort settings it keeps under HKCU through
    /// RegistryScanWrapper (removed after each test), and the cover-flow title order.
    /// </summary>
    public class ItemViewTests : System.IDisposable
    {
        private const string AddOnKey = @"Software\Evritra\SimpleTap\Add-ons\Evritra\EvritraTV";
        private const string SettingsKey = AddOnKey + @"\Settings";

        public ItemViewTests()
        {
            Registry.CurrentUser.CreateSubKey(AddOnKey).Close();
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(AddOnKey, false);
        }

        [Fact]
        public void SortSettingIsCreatedWrittenAndReadBack()
        {
            // Settings does not exist yet, so opening it reports false instead of creating it.
            Assert.False(RegistryScanWrapper.OpenSubKey(RootKeys.HCU, SettingsKey));

            Assert.True(RegistryScanWrapper.CreateSubKey(RootKeys.HCU, SettingsKey));
            RegistryScanWrapper.SetValue("SortColumn", "Title", RegistryValueKind.String);
            RegistryScanWrapper.CloseSubKey();

            Assert.True(RegistryScanWrapper.OpenSubKey(RootKeys.HCU, SettingsKey));
            // GetData's second argument comes back when the value is absent. SortDirection is
            // never written, so the default "Ascending" is what returns.
            Assert.Equal("Title", RegistryScanWrapper.GetData("SortColumn", "Album").ToString());
            Assert.Equal("Ascending", RegistryScanWrapper.GetData("SortDirection", "Ascending").ToString());
            RegistryScanWrapper.CloseSubKey();
        }

        [Fact]
        public void CoverFlowComparerOrdersTitlesBothWays()
        {
            List<MediaData> items = new[] { "Blue", "Amber", "Cyan" }.Select(t => new MediaData { Title = t }).ToList();

            // false sorts A to Z and true sorts Z to A, as the two assertions show.
            items.Sort(new CoverFlowComparer(false));
            Assert.Equal(new[] { "Amber", "Blue", "Cyan" }, items.Select(i => i.Title));
            items.Sort(new CoverFlowComparer(true));
            Assert.Equal(new[] { "Cyan", "Blue", "Amber" }, items.Select(i => i.Title));
        }
    }
}
