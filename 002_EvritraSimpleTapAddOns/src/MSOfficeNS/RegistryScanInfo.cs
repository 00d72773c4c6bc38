/*
 * Holds what the registry scan found for one office program. The launch UI uses AppID as the Name
 * of its controls, DisplayName as the label, IconPath for the icon and LaunchPath as the start
 * target.
 */
using System;

namespace Evritra.SimpleTapAddOns.MSOfficeNS
{
    internal class RegistryScanInfo
    {
        private string _version;
        private string _launchPath;
        private string _appID;
        private string _displayName;
        private string _iconPath;

        /// <summary>
        /// Every field starts as an empty string, so a property never reads null unless null is
        /// assigned to it.
        /// </summary>
        public RegistryScanInfo()
        {
            _version = String.Empty;
            _launchPath = String.Empty;
            _appID = String.Empty;
            _displayName = String.Empty;
            _iconPath = String.Empty;
        }

        public string AppID
        {
            get { return _appID; }
            set { _appID = value; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public string LaunchPath
        {
            get { return _launchPath; }
            set { _launchPath = value; }
        }

        public string IconPath
        {
            get { return _iconPath; }
            set { _iconPath = value; }
        }
    }
}
