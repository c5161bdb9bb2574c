/*
 * Holds integer constants shared with the plugin and connector code: connector identifiers,
 * handler option bits and the stages of adding or editing a source.
 */
using System;
using System.Windows;
using OUTSIDEXLib;

namespace DALLATIX
{
    //Connectors shipped with X1. System.Int32.
    //We can accept other constants
    public enum ConnectorUIDs
    {
        /// <summary>
        /// Any and Invalid are markers, not connectors.
        /// </summary>
        Any = -1,
        Invalid = 0,
        Files = 1,

        Outlook = 2,
        OE = 3,
        Eudora = 4,
        Mozilla = 5,
        Lotus = 6,
        Yahoo = 7,
        OfflineVault = 8,

        Exchange = 0x2FB858,
    };

    public enum HandlerOptions
    {
        /// <summary>
        /// A bit flag, so further options can be ORed with it.
        /// </summary>
        NoProgressBar = 0x00000001,
    };

    public enum AddEditSourceStatus
    {
        None = 0,
        Connecting = 1,
        Downloading = 2,
        Done = 3,
        Error = 4,
    };

}
