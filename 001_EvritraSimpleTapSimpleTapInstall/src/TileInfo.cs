using System;

namespace Evritra.SimpleTap.AddonInfo
{
    /// <summary>
    /// What the host knows of one tile when it reports the tile's use.
    /// </summary>
    public class TileInfo
    {
        public string Company { get; set; }

        public string TileName { get; set; }

        /// <summary>True for a tile that ships with the machine.</summary>
        public bool EvritraDefault { get; set; }

        public Version TileVersion { get; set; }

        public string Parameters { get; set; }

        public string Assembly { get; set; }

        public string BackgroundColor { get; set; }

        /// <summary>The zero-based workspace the tile is on.</summary>
        public uint Workspace { get; set; }
    }
}
