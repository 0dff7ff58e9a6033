/*
 * Regenerates an edited configuration with diagnostics and reports progress through the loading
 * operation. It listens for applied values only while no connection is alive.
 */
using System.Threading.Tasks;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.Services
{
	/// <summary>
	/// Specialized workspace for Xamarin.
	/// </summary>
	public partial class MobileWorkspace : WorkspaceDesignerViewModel
	{
		async Task<(bool, DiagnosticsContainer)> GenerateAndDiagnosticAfterEditAsync(LoadingOperation operation, Configuration configuration)
		{
			// Register the applying value event.
			if (!IsConnectionAlive)
			{
				ConfigurationManager.ApplyingValue += ConfigurationManager_ApplyingValue;
			}

			bool generationResult = false;
			DiagnosticsContainer diagnosticsContainer = null;
			// A common-application configuration is applied as it is; any other must match the
			// device's application (MatchApp), else false returns with a null diagnostics container.
			if (configuration.Type == ConfigurationType.CommonApplication || await MatchApp(configuration))
			{
				generationResult = GenerateAdvanced(
				configuration,
				out diagnosticsContainer,
				true,
				2, false, true,
				(progress, total) =>
				{
					// When no operation is given, progress updates are dropped.
					operation?.UpdateProgress(progress, total);
				});
			}

			// Remove the applying value event.
			if (!IsConnectionAlive)
			{
				ConfigurationManager.ApplyingValue -= ConfigurationManager_ApplyingValue;
			}

			return (generationResult, diagnosticsContainer);
		}

		/// <summary>
		/// Applies the configuration to the device, returning whether every value was written and the values not written
		/// </summary>
		public Task<(bool, DiagnosticsContainer)> ApplyConfiguration(Configuration configuration, LoadingOperation operation)
		{
			return GenerateAndDiagnosticAfterEditAsync(operation, configuration);
		}
	}
}
