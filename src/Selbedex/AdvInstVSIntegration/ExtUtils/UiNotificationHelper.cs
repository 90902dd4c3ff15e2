/*
 * Shows Visual Studio message boxes through VsShellUtilities.ShowMessageBox, varying only the icon
 * and, for questions, the buttons. Each call takes its caption from GetMsgBoxCaption, so a null
 * title becomes the extension's resource caption, and each call makes the first button the
 * default.
 */
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using Selbedex.AdvInstVSIntegration.Properties;

using System;
namespace Selbedex.AdvInstVSIntegration.ExtUtils
{
    public class UiNotificationHelper
    {
        public static void ShowError(IServiceProvider aServiceProvider, string aErrorMessage, string aTitle = null)
        {
            VsShellUtilities.ShowMessageBox(    aServiceProvider, 
                                                aErrorMessage,
                                                GetMsgBoxCaption(aTitle),
                                                OLEMSGICON.OLEMSGICON_CRITICAL, 
                                                OLEMSGBUTTON.OLEMSGBUTTON_OK, 
                                                OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
        }

        public static void ShowWarning(IServiceProvider aServiceProvider, string aWarningMessage, string aTitle = null)
        {
            VsShellUtilities.ShowMessageBox(aServiceProvider,
                aWarningMessage,
                GetMsgBoxCaption(aTitle),
                OLEMSGICON.OLEMSGICON_WARNING,
                OLEMSGBUTTON.OLEMSGBUTTON_OK,
                OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
        }

        public static void ShowInfo(IServiceProvider aServiceProvider, string aInfoMessage, string aTitle = null)
        {
            VsShellUtilities.ShowMessageBox(aServiceProvider,
                aInfoMessage,
                GetMsgBoxCaption(aTitle),
                OLEMSGICON.OLEMSGICON_INFO,
                OLEMSGBUTTON.OLEMSGBUTTON_OK,
                OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
        }

        /// <summary>
        /// Returns the result code ShowMessageBox reports for the pressed button, such as yes, no
        /// or cancel; with aCanCancel false only Yes and No are offered, and Yes is preselected
        /// because the first button is the default.
        /// </summary>
        public static int AskYesOrNo(IServiceProvider aServiceProvider, string aQuestion , string aTitle = null, bool aCanCancel = false)
        {
            var buttonMsg = aCanCancel ? OLEMSGBUTTON.OLEMSGBUTTON_YESNOCANCEL : OLEMSGBUTTON.OLEMSGBUTTON_YESNO;

            return VsShellUtilities.ShowMessageBox(
                                      aServiceProvider, 
                                      aQuestion,
                                      GetMsgBoxCaption(aTitle),
                                      OLEMSGICON.OLEMSGICON_QUERY,
                                      buttonMsg, 
                                      OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
        }

        /// <summary>
        /// Only null falls back to the resource caption; an explicitly given title, even an empty
        /// one, is passed through as is.
        /// </summary>
        private static string GetMsgBoxCaption(string aTitle)
        {
            return aTitle ?? AppResources.CaptionAdvInstExt;
        }
    }
}
