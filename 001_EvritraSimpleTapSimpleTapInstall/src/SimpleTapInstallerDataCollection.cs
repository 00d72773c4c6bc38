/*
 * Turns tile usage details into a flat dictionary of analytics variables and sends it through the
 * customer feedback manager. The file also supplies the caller-name helper that the installer's
 * log calls use. LogTileEvent fills the tile keys, using "not applicable" for missing values, and
 * SafeLogEvent guards the send. LogEvent then adds user and machine IDs, the report suite, the
 * server address, fixed page fields and a timestamp before handing the dictionary to
 * CustomerFeedbackManager.LogEvent. Exceptions along the way are logged and swallowed, so callers
 * never see a failure.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Evritra.SimpleTap;
using Evritra.SimpleTap.AddonInfo;
using Evritra.SimpleTapResources;

using Evritra.TVT.CustomerFeedback.Manager;

namespace Evritra.SimpleTap.SimpleTapInstaller
{
    public class SimpleTapInstallerDataCollection
    {
        /// <summary>
        /// Nothing is sent when either argument is null, while an empty tileEvent is still sent as
        /// "not applicable". Keys here are added with Add, so each appears once; LogEvent later
        /// adds its own keys with the indexer.
        /// </summary>
        public static void LogTileEvent(TileInfo tileUsedInfo, string tileEvent)
        {
            try
            {
                if ( (null != tileUsedInfo)
                   && (null != tileEvent)
                   )
                {
                    Dictionary<string, string> dicEvent = new Dictionary<string, string>();

                    dicEvent.Add("eVar11", "mouse");
                    dicEvent.Add("eVar13", "tiles");

                    if (!String.IsNullOrEmpty(tileEvent))
                    {
                        dicEvent.Add("events", tileEvent.ToLowerInvariant());
                    }
                    else
                    {
                        dicEvent.Add("events", "not applicable");
                    }

                    // The three prop/eVar pairs are filled only when both company and tile name
                    // are present. If either is missing, all six get "not applicable".
                    if ( (!String.IsNullOrEmpty(tileUsedInfo.Company))
                       && (!String.IsNullOrEmpty(tileUsedInfo.TileName))
                       )
                    {
                        dicEvent.Add("prop1", tileUsedInfo.Company + "/" + tileUsedInfo.TileName);
                        dicEvent.Add("prop2", tileUsedInfo.TileName);
                        dicEvent.Add("prop5", tileUsedInfo.Company);

                        dicEvent.Add("eVar1", tileUsedInfo.Company + "/" + tileUsedInfo.TileName);
                        dicEvent.Add("eVar2", tileUsedInfo.TileName);
                        dicEvent.Add("eVar8", tileUsedInfo.Company);
                    }
                    else
                    {
                        dicEvent.Add("prop1", "not applicable");
                        dicEvent.Add("prop2", "not applicable");
                        dicEvent.Add("prop5", "not applicable");

                        dicEvent.Add("eVar1", "not applicable");
                        dicEvent.Add("eVar2", "not applicable");
                        dicEvent.Add("eVar8", "not applicable");
                    }

                    // A company containing "$user" gives "user". Otherwise a set EvritraDefault
                    // gives "hardware/default", and anything else gives "vendor". An empty company
                    // always stays "vendor", even if EvritraDefault is set.
                    string companyString = "vendor";

                    if (!String.IsNullOrEmpty(tileUsedInfo.Company))
                    {
                        if (true == tileUsedInfo.Company.Contains("$user"))
                        {
                            companyString = "user";
                        }
                        else if (true == tileUsedInfo.EvritraDefault)
                        {
                            companyString = "hardware/default";
                        }
                    }

                    dicEvent.Add("prop3", companyString);
                    dicEvent.Add("eVar3", companyString);

                    if (null != tileUsedInfo.TileVersion)
                    {
                        dicEvent.Add("prop4", tileUsedInfo.TileVersion.ToString());
                        dicEvent.Add("eVar4", tileUsedInfo.TileVersion.ToString());
                    }
                    else
                    {
                        dicEvent.Add("prop4", "not applicable");
                        dicEvent.Add("eVar4", "not applicable");
                    }

                    if (!String.IsNullOrEmpty(tileUsedInfo.Parameters))
                    {
                        dicEvent.Add("eVar5", tileUsedInfo.Parameters);
                    }
                    else
                    {
                        dicEvent.Add("eVar5", "not applicable");
                    }

                    if (!String.IsNullOrEmpty(tileUsedInfo.Assembly))
                    {
                        dicEvent.Add("eVar6", tileUsedInfo.Assembly);
                    }
                    else
                    {
                        dicEvent.Add("eVar6", "not applicable");
                    }

                    // Only null is replaced, so an empty BackgroundColor is sent as an empty
                    // string.
                    if (null != tileUsedInfo.BackgroundColor)
                    {
                        dicEvent.Add("eVar7", tileUsedInfo.BackgroundColor.ToLowerInvariant());
                    }
                    else
                    {
                        dicEvent.Add("eVar7", "not applicable");
                    }

                    // Workspace is shifted by one, so Workspace 0 is reported as "1".
                    int workspaceIndex = (int)(tileUsedInfo.Workspace + 1);
                    dicEvent.Add("eVar22", workspaceIndex.ToString(CultureInfo.InvariantCulture));

                    SafeLogEvent(dicEvent);
                }
            }
            catch (Exception ex)
            {
                Evritra.TVT.Core.Logging.CLog.writeException(
                    "Unhandled exception",
                    SimpleTapInstallerLogInfo.methodName(),
                    ex);
            }
        }

        /// <summary>
        /// Exceptions from LogEvent, including failures to load the types it uses, are caught and
        /// logged here instead of reaching LogTileEvent.
        /// </summary>
        private static void SafeLogEvent(Dictionary<string, string> eventData)
        {
            try
            {
                LogEvent(eventData);
            }
            catch (Exception ex)
            {
                Evritra.TVT.Core.Logging.CLog.writeException(
                    "Unhandled exception",
                    SimpleTapInstallerLogInfo.methodName(),
                    ex);
            }
        }

        /// <summary>
        /// Keeping LogEvent out of line means the types it references are resolved when it is
        /// compiled. That happens at the call inside SafeLogEvent's try, so the catch there can log
        /// a load failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LogEvent(Dictionary<string, string> eventData)
        {
            // The indexer overwrites any key of the same name that is already in the dictionary.
            eventData["visitorID"] = CustomerFeedbackManager.UserId;
            eventData["eVar10"] = CustomerFeedbackManager.UserId;
            eventData["eVar29"] = CustomerFeedbackManager.MachineId;

            // RegistryFuncs.UseDevelopmentServer chooses between the development and production
            // report suite and the matching server address.
            if (RegistryFuncs.UseDevelopmentServer)
            {
                eventData["reportSuiteID"] = "REPORT_SUITE_ID_DEV";
                eventData["serverUrl"] = "http://analytics.example/b/ss/REPORT_SUITE_ID_DEV/6";
            }
            else
            {
                eventData["reportSuiteID"] = "REPORT_SUITE_ID_PROD";
                eventData["serverUrl"] = "http://analytics.example/b/ss/REPORT_SUITE_ID_PROD/6";
            }

            eventData["sc_xml_ver"] = "1.0";
            eventData["pageName"] = "simpletap";
            // The "o" format gives a round-trip local time that includes its UTC offset.
            eventData["timestamp"] = DateTime.Now.ToString("o", CultureInfo.InvariantCulture);

            CustomerFeedbackManager.LogEvent("Evritra.TVT.CustomerFeedback.OmnitureSiteCatalyst", eventData);
        }
    }

    public static class SimpleTapInstallerLogInfo
    {
        public static string methodName()
        {
            // Skipping one frame drops methodName itself, so frame 0 is its caller. Called from
            // deserialize it returns "deserialize", and from a constructor it returns ".ctor".
            StackTrace st = new StackTrace(1);

            StackFrame sf = st.GetFrame(0);
            System.Reflection.MethodBase mb = sf.GetMethod();
            return mb.Name;
        }
    }
}
