/*
 * Sets up the Android entry activity for this app. It adds this assembly to the IoC container,
 * resolves the app's UI application type, and fills the shared ApplicationConstants with fixed
 * values and feature flags. It also registers one additional info entry: a disclaimer with an
 * Export action. That action renders the disclaimer to an A4 PDF inside a loading operation, asks
 * the user how to export it, and passes the chosen type and file path to ProcessExportRequest,
 * which either mails or shares the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using ObvaVex;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.Droid;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Services;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.Services;
using ObvaVex.Utils;

using Applica.UI;

namespace Applica.Droid
{
    /// <summary>
    /// Besides the launcher entry, two NFC filters route intents here: NDEF messages whose URI uses
    /// http on host device.example, and any discovered tag. Because of ConfigurationChanges,
    /// rotation, screen size and UI mode changes are handled by the running activity instead of
    /// recreating it.
    /// </summary>
    [Activity( Label = "APPLICA_CommissioningApp",
      Icon = "@mipmap/apllica_icon",
      ResizeableActivity = false,
      ScreenOrientation = ScreenOrientation.Portrait,
      Theme = Application.Android11Theme,
      MainLauncher = true,
      HardwareAccelerated = true,
      ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode )]
    [IntentFilter( new string[] { "android.intent.action.MAIN" },
      Categories = new string[] { "android.intent.category.LAUNCHER" } )]
    [IntentFilter( new[] { Android.Nfc.NfcAdapter.ActionNdefDiscovered },
      Categories = new[] { "android.intent.category.DEFAULT" },
      DataScheme = "http",
      DataHost = "device.example" )]
    [IntentFilter( new[] { Android.Nfc.NfcAdapter.ActionTagDiscovered },
      Categories = new[] { "android.intent.category.DEFAULT" } )]
    public class MainActivity : BaseMainActivity
    {
        public const string APP_NAME = "Applica";
        public const string DROID_APP_PACKAGE_NAME = "com.pribero.applica";
        // Derived from the package name, so it is always that name followed by .provider.
        public const string DROID_PROVIDER_AUTHORITY = DROID_APP_PACKAGE_NAME + ".provider";

        protected override void LoadCustomAssemblies()
        {
            // The executing assembly is added before the base implementation runs.
            IoC.Instance.AddCustomAssembly( Assembly.GetExecutingAssembly() );
            base.LoadCustomAssemblies();
        }

        protected override ObvaVex.Commissioning.Mobile.UI.App GetCustomApplicationInstance()
        {
            // The concrete app type is resolved from the container and returned as the base UI App
            // type, so Applica.UI.App must derive from it.
            return IoC.Instance.Resolve<Applica.UI.App>();
        }

        protected override void SetCustomApplicationConstants()
        {
            ApplicationConstants.AppName = APP_NAME;
            ApplicationConstants.ContentManagerApp = "applica";
            ApplicationConstants.ContentManagerDefaultUrl = "";
            ApplicationConstants.ContentManagerDefaultAutoFill = string.Empty;
            ApplicationConstants.TeraPortalDefaultUrl = "tenant.teraportal.example";
            ApplicationConstants.TeraPortalDefaultAutoFill = string.Empty;
            ApplicationConstants.ShowTenantEntry = true;
            ApplicationConstants.NfcSupport = true;
            ApplicationConstants.BleSupport = true;
            ApplicationConstants.WifiSupport = true;
            ApplicationConstants.RemoteSupport = false;
            ApplicationConstants.AlarmsSupport = true;
            ApplicationConstants.DataSupport = true;
            ApplicationConstants.ParametersSupport = true;
            ApplicationConstants.ConfigurationsSupport = true;
            ApplicationConstants.ShareSupport = true;
            ApplicationConstants.PgdxSupport = false;
            ApplicationConstants.WifiGtwSupport = true;
            ApplicationConstants.CpcoSupport = true;
            ApplicationConstants.LiveSupport = true;
            ApplicationConstants.GraphSupport = true;
            ApplicationConstants.EventSupport = true;
            ApplicationConstants.DynamicView_ShowSaveConfigurationButton = true;

            // Clearing first means repeated calls leave one disclaimer entry rather than piling up
            // duplicates.
            ApplicationConstants.AdditionalInfos.Clear();
            // Title and text are passed as getters rather than strings, so their values are read
            // each time they are called instead of being fixed now; the list holds optional title
            // and action pairs.
            ApplicationConstants.AdditionalInfos.Add( (() => ApplicaStrings.DisclaimerTitle,
              () => ApplicaStrings.DisclaimerText,
              new List<(Func<string> Title, Action<object?> Action)?>()
              {
                  ( () => ApplicaStrings.Export, context =>
                  {
                      TaskUtils.DoAction( async () =>
                      {
                          // path is assigned only inside the loading operation, so its value after
                          // the await decides between the error message and the export dialog.
                          string path = null;
                          await IoC.Instance.Resolve<ILoadingService>()?.ExecuteOperationAsync(
                              new LoadingOperation( ApplicaStrings.PleaseWait, ApplicaStrings.Loading ),
                              async () =>
                              {
                                  // For example, with Export as "Export" and DisclaimerTitle as
                                  // "Disclaimer", the target becomes
                                  // ApplicationDir/Export/Disclaimer.pdf.
                                  path = PathUtils.Combine( CommissioningConstants.ApplicationDir, ApplicaStrings.Export, ApplicaStrings.DisclaimerTitle + ".pdf" );
                                  // The path returned by the service replaces the requested one.
                                  // In the HTML, white-space pre-line keeps the line breaks of the
                                  // disclaimer text, and the pages are A4 with 10 mm margins.
                                  path = await IoC.Instance.Resolve<IToPdfService>()?.ToPdfAsync(
                                      "<html><body style='font:14px/150% Verdana, sans-serif;-webkit-text-size-adjust: 100%'><h1>" + ApplicaStrings.DisclaimerTitle + "</h1><p style='white-space: pre-line'>" + ApplicaStrings.DisclaimerText + "</p></body></html>",
                                      path,
                                      PageSize.IsoA4,
                                      PageMargin.CreateInMillimeters( 10 ) );
                              } );
                          // A null path means no PDF was produced, so the user sees an error and
                          // nothing is exported.
                          if( path is null )
                          {
                              await IoC.Instance.Resolve<IPopupService>()?.ShowMessage(
                                  new DialogMessageSettings( ApplicaStrings.UnknownError, ApplicaStrings.Error, DialogMessageType.Error ) );
                              return;
                          }
                          var resp = await IoC.Instance.Resolve<IPopupService>()?.ShowExport(
                                  new ExportRequest() );
                          // Item2 of the dialog result carries the ExportType the user picked.
                          ProcessExportRequest( resp.Value.Item2, path );
                      }, "SetCustomApplicationConstants" );
                  })
              } ) );
        }

        /// <summary>
        /// Sends the exported file by mail or saves it to a file
        /// </summary>
        /// <param name="type"></param>
        /// <param name="path"></param>
        internal static void ProcessExportRequest( ExportType type, string path )
        {
            // Export types other than these two match no case and do nothing.
            switch( type )
            {
                case ExportType.SendEmail:
                    {
                        // The file name without extension is the first argument and the single
                        // path forms the attachment list; the remaining three arguments are null.
                        IoC.Instance.Resolve<MobileWorkspace>()?.SendAttachmentsViaMail( System.IO.Path.GetFileNameWithoutExtension( path ), new List<string>() { path }, null, null, null );
                        break;
                    };
                // The file is saved only when the resolved dialog service is a
                // MobileDialogService; otherwise the as-cast gives null and the call is skipped.
                case ExportType.ShareWith:
                    {
                        ( IoC.Instance.Resolve<IDialogService>() as MobileDialogService )?.SaveFile( new List<string>() { path }.ToArray() );
                        break;
                    }
            }
        }
    }
}
