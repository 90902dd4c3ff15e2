/*
 * Holds the identifiers the package uses, each as a string constant and, for some, as a parsed
 * Guid. The const strings are compile-time values, so they can appear in attribute arguments,
 * while the static readonly Guid fields are parsed from those same strings once, when the class is
 * first initialized.
 */
using System;

namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    public static class GuidList
    {
        /// <summary>
        /// Each Guid field below is built from one of these strings, so a string and its Guid can't
        /// drift apart; a malformed string would make the first read of any Guid field fail with a
        /// type initialization error.
        /// </summary>
        public const string guidAdvInstProjectEditorPkgString = "85267c4c-4bfc-40bb-97c3-675639887cec";
        public const string guidAdvInstProjectEditorCmdSetString = "6dfa036a-614e-4a7a-b947-d3b469928f33";
        public const string guidAdvInstProjectEditorEditorFactoryString = "ae40a4d1-a614-4a08-b9e2-b74e011783ed";
        public const string guidAipViewerAdvInstProjectEditorString = "dfa640ba-5d77-4e9e-8caf-82a900ccb12e";
        public const string guidAdvancedInstallerImportCmdSetString = "cc6ead62-57af-441a-9cd2-a679d1c431f4";

        public const string guidAdvInstVSPkgString = "634d2762-4905-4843-b74c-649d410524f9";
        public const string guidAdvInstVSCmdSetString = "b5431066-1006-4e3f-8f8b-3bf4c89da842";
        public const string guidAdvInstVSOptionsPgString = "27fa9ebc-e505-4b5c-bcc5-29d8548900ef";
        public const string guidAdvInstVSOutWndString = "daa45c04-efb6-4e5a-a705-23a33d40537d";
        public const string guidAdvInstProjectFactoryString = "840c416c-b8f3-42bc-b0dd-f6bb14c9f8cb";
        public const string guidAdvInstGeneralPropertyPage = "f84ac954-74b2-4d15-a450-b6de7b7d12c9";
        public const string guidAdvInstDebugPropertyPage = "5e18c0c5-529d-4888-b719-cbeeef70a5b0";

        public static readonly Guid GuidAdvInstProjectEditorCmdSet = new Guid(guidAdvInstProjectEditorCmdSetString);
        public static readonly Guid GuidAdvInstProjectEditorEditorFactory = new Guid(guidAdvInstProjectEditorEditorFactoryString);
        public static readonly Guid GuidAipViewerAdvInstProjectEditor = new Guid(guidAipViewerAdvInstProjectEditorString);
        public static readonly Guid GuidAdvancedInstallerImportCmdSet = new Guid(guidAdvancedInstallerImportCmdSetString);

        public static readonly Guid GuidAdvInstVSCmdSet = new Guid(guidAdvInstVSCmdSetString);
        public static readonly Guid GuidAdvInstProjectFactory = new Guid(guidAdvInstProjectFactoryString);
    };
}
