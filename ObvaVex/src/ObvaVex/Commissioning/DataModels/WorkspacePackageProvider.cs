/*
 * Downloads, unpacks and installs a product's cloud workspace package into the version folder
 * given by a WorkspacePathsProvider. EnsureWorkspacePackage drives the flow: it clears leftovers
 * from interrupted runs, creates a lock file, and compares the installed manifest with the newest
 * packet listed by ContentManagerApi. When they differ it prepares and downloads the archive next
 * to the version folder. The newest local archive is then extracted (zip, tar or lzma-compressed
 * tar) through a "tmp" folder under ProductPath, the staged package info replaces the manifest,
 * and the lock is removed. A null return means success; otherwise a localized error message is
 * returned.
 */
using IxriLor.Tupi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Utils;
using ObvaVex.CloudServices;
using ObvaVex.CloudServices.Extensions;
using ObvaVex.Components.Services;
using ObvaVex.Compression;
using ObvaVex.Utils;
using Newtonsoft.Json;

namespace ObvaVex.Commissioning.DataModels
{
	public static class WorkspacePackageProvider
	{
		/// <summary>
		/// One entry of the ListPackets reply. The properties are getter-only, so Json.NET fills
		/// them through the constructor, matching JSON names such as packet_revision_id, oem, proj
		/// and machine to its parameter names.
		/// </summary>
		private class PacketResponse
		{
			public int PacketRevisionID { get; }
			public string Community { get; }
			public string CreationDate { get; }
			public string RevisionCode { get; }
			public string Description { get; }
			public string Tenant { get; }
			public string OemId { get; }
			public string ProjectId { get; }
			public string ProjectVersion { get; }
			public string MachineCode { get; }

			[JsonConstructor]
			public PacketResponse(int packet_revision_id, string community, string creation_date, string revision_code, string description, string tenant, string oem, string proj, string version, string machine)
			{
				PacketRevisionID = packet_revision_id;
				Community = community;
				CreationDate = creation_date;
				RevisionCode = revision_code;
				Description = description;
				Tenant = tenant;
				OemId = oem;
				ProjectId = proj;
				ProjectVersion = version;
				MachineCode = machine;
			}
		}

		/// <summary>
		/// Reply from PreparePacket: the download id later passed to DownloadPacket, and a delay in
		/// seconds that EnsureWorkspacePackage multiplies by 1000 before waiting.
		/// </summary>
		private class PreparePacketResponse
		{
			public string PacketDownloadID { get; }
			public int DelayTime { get; }

			[JsonConstructor]
			public PreparePacketResponse(string packet_download_id, int delay_time)
			{
				PacketDownloadID = packet_download_id;
				DelayTime = delay_time;
			}
		}

		/// <summary>
		/// Read from GetPacketFileInfo and also written back per top-level folder as FILES_INFO.
		/// The JsonProperty name and the constructor parameter both use "file_list_info", so a
		/// written file has the same shape as the server reply.
		/// </summary>
		public class PacketFileInfoResponse
		{
			[JsonProperty(PropertyName = "file_list_info")]
			public FileListInfo[] FileListInfo { get; }

			[JsonConstructor]
			public PacketFileInfoResponse(IEnumerable<FileListInfo> file_list_info)
			{
				// The input is copied into an array, so later grouping does not enumerate the
				// source again; a null list throws here, and GetPacketFileInfo catches that and
				// returns null.
				FileListInfo = file_list_info.ToArray();
			}
		}

		/// <summary>
		/// One packaged file with its metadata; EnsureWorkspacePackage groups entries by the first
		/// segment of PacketPath.
		/// </summary>
		public class FileListInfo
		{
			[JsonProperty(PropertyName = "packet_path")]
			public string PacketPath { get; }
			[JsonProperty(PropertyName = "tags")]
			public string Tags { get; }
			[JsonProperty(PropertyName = "keywords")]
			public string Keywords { get; }
			[JsonProperty(PropertyName = "category")]
			public string Category { get; }

			[JsonConstructor]
			public FileListInfo(string packet_path, string tags, string keywords, string category)
			{
				PacketPath = packet_path;
				Tags = tags;
				Keywords = keywords;
				Category = category;
			}
		}

		/// <summary>
		/// JSON body that the download endpoint returns with status 200 while the archive is not
		/// ready yet; EnsureWorkspacePackage reads only DelayTime from it.
		/// </summary>
		private class DownloadPacketResponse
		{
			public string Error { get; }
			public int DelayTime { get; }
			public string ContentType { get; set; }

			[JsonConstructor]
			public DownloadPacketResponse(string error, int delay_time)
			{
				Error = error;
				DelayTime = delay_time;
			}
		}

		/// <summary>
		/// Extensions treated as downloaded archives by GetLocalPackages and
		/// GetAllLocalManagedPaths, matched with case-sensitive equality against Path.GetExtension.
		/// Referring to the constants declared below works because constants are compile-time
		/// values.
		/// </summary>
		private static string[] MANAGED_CLOUD_EXTENSIONS = new string[] { ZIP_FILE_EXTENSION, TAR_FILE_EXTENSION, LZMA_FILE_EXTENSION };
		private const string ZIP_FILE_EXTENSION = ".zip";
		private const string TAR_FILE_EXTENSION = ".tar";
		private const string LZMA_FILE_EXTENSION = ".lzma";

		/// <summary>
		/// Category names a caller can pass to EnsureWorkspacePackage; there, a category ending in
		/// "-" gets the target appended before it is sent to the server.
		/// </summary>
		public static string CATEGORY_CLONING = "cloning";
		public static string CATEGORY_CONFIGURATIONS = "configurations";
		public static string CATEGORY_LOGO = "logo";
		public static string CATEGORY_DOCS = "docs";
		public static string CATEGORY_FIRMWARE = "firmware";
		public static string CATEGORY_I18N = "i18n";
		public static string CATEGORY_MULTISTATE = "multistate";
		public static string CATEGORY_VARIABLES_MODEL = "variables-model";
		public static string CATEGORY_DATA_PRESENTATION = "data-presentation";
		public static string CATEGORY_PROFILES = "profiles";
		public static string CATEGORY_CWEB = "cweb";

		/// <summary>
		/// File name written into each top-level package folder holding that folder's FileListInfo
		/// entries as JSON.
		/// </summary>
		public const string FILES_INFO = ".filesInfo.txt";
		private const string VERSION_PREFIX = "v";
		private const string SEPARATOR = "_";
		/// <summary>
		/// Evaluates to "_v", the marker between machine code and version in package names, so
		/// "ABC_v1.2" splits into "ABC" and "1.2".
		/// </summary>
		private const string PACKAGE_FILE_VERSION_PREFIX = SEPARATOR + VERSION_PREFIX;

		#region [-------- Private Methods --------]

		/// <summary>
		/// Extracts a zip stream and installs its first top-level directory as VersionFolder. The
		/// message is set only when the move step throws; EnsureWorkspacePackage ignores the return
		/// value and judges success by whether VersionFolder exists afterwards.
		/// </summary>
		private static string UnzipFile(WorkspacePathsProvider pathsProvider, Stream zipFile)
		{
			string message = null;
			if (zipFile != null)
			{
				//Extrai o pacote em uma pasta temporária
				string tmpDir = PathUtils.Combine(pathsProvider.ProductPath, "tmp");
				// Clearing tmp first keeps files from an earlier run from mixing with this
				// extraction.
				if (Directory.Exists(tmpDir))
				{
					Directory.Delete(tmpDir, true);
				}

				bool successed = ZipUtils.ExtractZipFile(zipFile, tmpDir).Success;

				if (successed)
				{
					//Carrega a versão descompactada para a pasta oficial
					try
					{
						// Directory.Move fails when the destination exists, so the old version
						// folder is removed first; if the move then throws, no version folder
						// remains.
						if (Directory.Exists(pathsProvider.VersionFolder))
						{
							Directory.Delete(pathsProvider.VersionFolder, true);
						}

						//Tenta mover uma vez
						Directory.Move(Directory.EnumerateDirectories(tmpDir).First(), pathsProvider.VersionFolder);

						//Apaga diretório temporário
						if (Directory.Exists(tmpDir))
						{
							Directory.Delete(tmpDir, true);
						}
					}
					catch (Exception ex)
					{
						// Reaching here means the old VersionFolder may already be deleted, so the
						// caller will later find no installed package.
						successed = false;
						message = ex.Message;
					}
				}

				//Apaga diretório até mesmo temporário, caso falhe
				if (!successed && Directory.Exists(tmpDir))
				{
					Directory.Delete(tmpDir, true);
				}
			}
			return message;
		}

		/// <summary>
		/// Decompresses the lzma stream into a temporary tar file and hands it to UntarFile.
		/// Decompression errors are swallowed; an empty output is the only failure signal and
		/// yields "invalid *.lzma file". The temp file is deleted in the finally block on every
		/// return path.
		/// </summary>
		private static string UntarLZMAFile(WorkspacePathsProvider pathsProvider, Stream lzmaFile)
		{
			if (lzmaFile != null)
			{
				string tmpFile = FileUtils.GetTempFile(false);
				try
				{
					using (var tarFile = new FileStream(tmpFile, FileMode.Create, FileAccess.ReadWrite))
					{
						try
						{
#pragma warning disable CA1416 // Validar a compatibilidade da plataforma
							LZMAUtils.Decompress(lzmaFile, tarFile);
#pragma warning restore CA1416 // Validar a compatibilidade da plataforma
						}
						catch (Exception)
						{
						}
						if (tarFile == null || tarFile.Length == 0)
						{
							return "invalid *.lzma file";
						}

						// Decompression leaves the position at the end of the file; rewinding lets
						// TarArchive read from the first entry.
						tarFile.Position = 0;
						var message = UntarFile(pathsProvider, tarFile);
						return message;
					}
				}
				finally
				{
					FileUtils.DeleteSafe(tmpFile);
				}
			}
			return null;
		}

		/// <summary>
		/// Extracts a tar stream into tmp and, unlike UnzipFile, installs the whole tmp folder as
		/// VersionFolder, so entry names are relative to the package root. Returns null on success
		/// or null input, else the exception message.
		/// </summary>
		private static string UntarFile(WorkspacePathsProvider pathsProvider, Stream tarFile)
		{
			string message = null;
			if (tarFile != null)
			{
				//Extrai o pacote em uma pasta temporária
				string tmpDir = PathUtils.Combine(pathsProvider.ProductPath, "tmp");
				if (Directory.Exists(tmpDir))
				{
					Directory.Delete(tmpDir, true);
				}

				bool successed = true;
				try
				{
					// Called once per tar entry with its name and content. An entry whose resolved
					// path leaves tmpDir, such as "../x", throws; the whole extraction then stops
					// and its message is returned.
					TarArchive.Export(tarFile, (name, stream) =>
					{
						var outFile = PathUtils.Combine(tmpDir, name);
						if (!IsInsideFolder(tmpDir, outFile))
						{
							throw new InvalidDataException("Invalid entry name in tar package: " + name);
						}
						// Parent folders are created per file because an entry can arrive before
						// any entry for its directory.
						Directory.CreateDirectory(Path.GetDirectoryName(outFile));
						File.WriteAllBytes(outFile, stream.ReadAllBytes());
					}, true);
				}
				catch (Exception ex)
				{
					successed = false;
					message = ex.Message;
				}

				if (successed)
				{
					//Carrega a versão descompactada para a pasta oficial
					try
					{
						// Old content is removed so the moved folder replaces it rather than being
						// merged into it.
						if (Directory.Exists(pathsProvider.VersionFolder))
						{
							Directory.Delete(pathsProvider.VersionFolder, true);
						}

						//Tenta mover uma vez
						//@Task@47610: [Bug - Dev] [Connectivity diagnosis] "System.IO.DirectoryNotFoundException" message displayed during a connectivity diagnosis - This happens intermittently only for customers working on weak Internet connections.
						DirectoryUtils.MoveSafe(tmpDir, pathsProvider.VersionFolder);

						//Apaga diretório temporário
						if (Directory.Exists(tmpDir))
						{
							Directory.Delete(tmpDir, true);
						}
					}
					catch (Exception ex)
					{
						successed = false;
						message = ex.Message;
					}
				}

				//Apaga diretório até mesmo temporário, caso falhe
				if (!successed && Directory.Exists(tmpDir))
				{
					Directory.Delete(tmpDir, true);
				}
			}
			return message;
		}

		/// <summary>
		/// Path.GetFullPath resolves "." and ".." segments before comparing. A trailing separator
		/// is appended to the base so that "C:\a\tmp2\x" does not count as inside "C:\a\tmp"; the
		/// comparison is ordinal and case-sensitive.
		/// </summary>
		private static bool IsInsideFolder(string baseFolder, string path)
		{
			string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
		}

		/// <summary>
		/// Asks the server for the packets matching this product, version and machine code, with
		/// environment defaulting to "PROD", and returns the first after sorting. Returns null when
		/// IsConnected reports no connection, when the status is not OK, or on any exception, which
		/// is logged.
		/// </summary>
		private static PacketResponse ListPackets(WorkspacePathsProvider pathsProvider, string environment, string tenant, string token)
		{
			try
			{
				if (IoC.Instance.Resolve<IPlatformService>().IsConnected(5000))
				{
					using (HttpResponseMessage response = ContentManagerApi
                        .ListPackets(pathsProvider.OemId, pathsProvider.ProductId, pathsProvider.ProjectVersion, pathsProvider.MachineCode, environment ?? "PROD", tenant, token)
					    .Result)
					{
						if (response.StatusCode == HttpStatusCode.OK)
						{
							// LINQ sorting is stable, so the second OrderByDescending ranks by
							// ProjectVersion and keeps RevisionCode descending within equal
							// versions; both are compared as strings.
							var packets = JsonConvert.DeserializeObject<PacketResponse[]>(response.Content.ReadAsStringAsync().Result)
								.OrderByDescending(p => p.RevisionCode)
								.OrderByDescending(p => p.ProjectVersion);
							return packets.FirstOrDefault();
						}
					}
				}
			}
			catch (Exception ex)
			{
				DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}{3}{4}", DateTime.UtcNow, CommissioningStrings.DiagnosisInfo, ex.Message, Environment.NewLine, ex.StackTrace));
			}
			return null;
		}

		/// <summary>
		/// Asks the server to build the archive for the chosen categories and tags; a null result
		/// (non-OK status or a logged exception) makes EnsureWorkspacePackage return
		/// DownloadFailed.
		/// </summary>
		private static PreparePacketResponse PreparePacket(WorkspacePathsProvider pathsProvider, int packetRevisionID, IEnumerable<string> categories, IEnumerable<string> tags, string tenant, string token, string apptype)
		{
			try
			{
				using (HttpResponseMessage response = ContentManagerApi.PreparePacket(packetRevisionID, categories, tags, tenant, token, apptype).Result)
				{
					if (response.StatusCode == HttpStatusCode.OK)
					{
						return JsonConvert.DeserializeObject<PreparePacketResponse>(response.Content.ReadAsStringAsync().Result);
					}
				}
			}
			catch (Exception ex)
			{
				DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}{3}{4}", DateTime.UtcNow, CommissioningStrings.DiagnosisInfo, ex.Message, Environment.NewLine, ex.StackTrace));
			}
			return null;
		}

		/// <summary>
		/// Fetches the per-file metadata for the same selection. A null result does not stop the
		/// download; it only means no FILES_INFO files are written.
		/// </summary>
		private static PacketFileInfoResponse GetPacketFileInfo(WorkspacePathsProvider pathsProvider, int packetRevisionID, IEnumerable<string> categories, IEnumerable<string> tags, string tenant, string token, string apptype)
		{
			try
			{
				using (HttpResponseMessage response = ContentManagerApi.GetPacketFileInfo(packetRevisionID, categories, tags, tenant, token, apptype).Result)
				{
					if (response.StatusCode == HttpStatusCode.OK)
					{
						return JsonConvert.DeserializeObject<PacketFileInfoResponse>(response.Content.ReadAsStringAsync().Result);
					}
				}
			}
			catch (Exception ex)
			{
				DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}{3}{4}", DateTime.UtcNow, CommissioningStrings.DiagnosisInfo, ex.Message, Environment.NewLine, ex.StackTrace));
			}
            return null;
        }

		#endregion

		/// <summary>
		/// Brings VersionFolder up to date and returns null on success or a localized message on
		/// failure. Steps run in order: cleanup, lock creation, optional download when online,
		/// extraction of the newest local archive, the manifest swap, FILES_INFO writing, then lock
		/// removal. Extraction also runs offline, so an archive downloaded earlier can still be
		/// installed.
		/// </summary>
		public static string EnsureWorkspacePackage(WorkspacePathsProvider pathsProvider, LoadingOperation operation, bool update, string idiom, string target, string[] categories, string[] languages, string environment, string tenant, string token)
		{
			//Remove pastas de pacotes inválidos (que não estão com os pacotes completamente baixados)
			DeleteInvalidPackageFolder(pathsProvider);
			// A lock file still present here means an earlier run did not finish, so every
			// "<VersionFolder>.*" file, including the lock, is removed.
			DeleteInvalidPackages(pathsProvider);

			// The lock is deleted only at the end when a manifest exists, so a crash at any point
			// leaves it behind for the next call's cleanup.
			if (!File.Exists(pathsProvider.PackageLockFilePath))
			{
                Directory.CreateDirectory(Path.GetDirectoryName(pathsProvider.PackageLockFilePath));
                using (var file = new StreamWriter(pathsProvider.PackageLockFilePath))
				{
					file.Close();
				}
			}

			//Realiza download da última versão disponível
            PacketFileInfoResponse fileInfo = null;
            var platformService = IoC.Instance.Resolve<IPlatformService>();
			IoC.Instance.Resolve<IRegistryService>();


			if (platformService.IsConnected(5000))
			{
				try
				{
					var manifest = GetCurrentRevision(pathsProvider);
					var packageManifest = GetLocalPackageRevision(pathsProvider);
					// Staged package info that differs from the installed manifest means a
					// download finished but was not installed; the folder is removed so the staged
					// archive gets extracted, and the staged info counts as current.
					if (packageManifest != null && (manifest?.ProjectVersion != packageManifest?.ProjectVersion || manifest?.PackageRevision != packageManifest?.PackageRevision))
					{
						if (Directory.Exists(pathsProvider.VersionFolder))
						{
							Directory.Delete(pathsProvider.VersionFolder, true);
						}
						manifest = packageManifest;
					}
					else
					{
						// With nothing pending, leftover archives are removed; the lock just
						// created is kept because DeletePackages is called without FullClear.
						DeletePackages(pathsProvider);
					}

					// The server is contacted only when nothing is installed or the caller asked
					// for an update.
					if (manifest == null || update)
					{
						var packet = ListPackets(pathsProvider, environment, tenant, token);
						if (packet != null)
						{
							// Version and revision are compared case-insensitively; a difference
							// in either one triggers a download.
							if (manifest == null ||
								string.Compare(manifest.ProjectVersion, packet.ProjectVersion, true) != 0 ||
								string.Compare(manifest.PackageRevision, packet.RevisionCode, true) != 0)
							{
								//Inicia operação de download
								operation?.PushState(CommissioningStrings.Downloading, null, null, false);

								//Salva informações
								var manifestTemp = ProductManifest.Create();

								// The packet info is saved to PackageInfoFilePath, not to the
								// manifest; it replaces the manifest only after extraction
								// produces VersionFolder.
								manifestTemp.PackageMeaningufulName = packet.Description;
								manifestTemp.PackageRevision = packet.RevisionCode;
								manifestTemp.MachineCode = packet.MachineCode;
								manifestTemp.OemID = packet.OemId;
								manifestTemp.ProjectID = packet.ProjectId;
								manifestTemp.ProjectVersion = packet.ProjectVersion;
								manifestTemp.Save(pathsProvider.PackageInfoFilePath);

								//Constrói listas de tags e categorias
								var tags = new List<string>();
								if (languages != null)
								{
									languages.ForEach(lang => tags.Add($"lang_{lang}"));
								}
								if (idiom != null)
								{
									tags.Add($"target_{idiom}");
								}
								tags.Add("lang_default");
								// A category ending in "-" is completed with the target, so
								// "cweb-" with target "web" becomes "cweb-web"; without both a
								// target and categories, none are sent.
								var cat = target != null && categories != null
									? categories.Select(c => c.EndsWith("-") ? c + target : c).ToList()
									: new List<string>();
								
								//Cria arquivo no servidor e obtém o código de download
								var preparePacket = PreparePacket(pathsProvider, packet.PacketRevisionID, cat, tags, tenant, token, target);
								if (preparePacket == null)
								{
                                    // This return happens before the try/finally below, so the
                                    // state pushed for the download is popped here.
                                    operation?.PopState();
                                    return CommissioningStrings.DownloadFailed;
								}
								fileInfo = GetPacketFileInfo(pathsProvider, packet.PacketRevisionID, cat, tags, tenant, token, target);

								//Realiza o delay inical do UOD-40
								if (preparePacket.DelayTime > 0)
								{
									// The server's initial delay is given in seconds.
									TaskUtils.Delay(preparePacket.DelayTime * 1000);
								}
								
								//Realiza o download do pacote
                                HttpResponseMessage downloadResponse = null;
                                try
								{
									// The finally block pops the operation state and disposes the
									// current response on every exit, including the early returns
									// below.
									downloadResponse = ContentManagerApi
										.DownloadPacket(preparePacket.PacketDownloadID, tenant, token)
										.Result;

									if (downloadResponse.StatusCode == HttpStatusCode.OK)
									{
										//Realiza o delay no caso de status HTTP 202 (equivalente ao delay inicial do UOD-40)
										for (int i = 0; i < 3 && downloadResponse.Content.Headers.ContentType.MediaType == "application/json"; i++)
										{
											// Each retry waits the delay given in the JSON body
											// and disposes the old response before replacing it;
											// after three retries the loop stops even if the body
											// is still JSON.
											var downloadResult = JsonConvert.DeserializeObject<DownloadPacketResponse>(downloadResponse.Content.ReadAsStringAsync().Result);
											TaskUtils.Delay(downloadResult.DelayTime * 1000);
											downloadResponse.Dispose();

											//Refaz a tentativa
											downloadResponse = ContentManagerApi.DownloadPacket(preparePacket.PacketDownloadID, tenant, token).Result;
										}

										// A body that is still JSON after the retries is treated
										// as a server error, and any staged archives are removed.
										if (downloadResponse.Content.Headers.ContentType.MediaType == "application/json")
										{
											//Remove pacote local caso o servidor online arremesse status 200 como se fosse 
											//um arquivo válido porém o conteúdo seja um JSON com mensagem de erro.
											DeletePackages(pathsProvider);
											return CommissioningStrings.DownloadFailed;
										}


										// The extension comes from the media subtype:
										// "application/zip" gives "zip" and the file
										// "<VersionFolder>.zip.tmp".
										string extension = downloadResponse.Content.Headers.ContentType.MediaType.Split(new[] { '/' }).Last();
										string downloadTmpFileToMove = pathsProvider.VersionFolder + "." + extension + ".tmp";
										Directory.CreateDirectory(Path.GetDirectoryName(downloadTmpFileToMove));
										using (var clientStream = File.Create(downloadTmpFileToMove))
										{
											downloadResponse.DownloadAsync(clientStream, operation).Wait();
											clientStream.FlushAsync().Wait();
											clientStream.Close();
										}

										// The file is kept only when its size equals
										// Content-Length; a missing Content-Length also counts as
										// a failure. Dropping ".tmp" yields "<VersionFolder>.zip",
										// the name GetLocalPackages looks for.
										if (File.Exists(downloadTmpFileToMove) && new FileInfo(downloadTmpFileToMove).Length == downloadResponse.Content.Headers.ContentLength)
										{
											FileUtils.MoveSafe(downloadTmpFileToMove, Path.ChangeExtension(downloadTmpFileToMove, null), true);
										}
										else
										{
											return CommissioningStrings.DownloadFailed;
										}
									}

								}
								finally
								{
									operation?.PopState();
									downloadResponse?.Dispose();
								}
							}
						}
					}
				}
				catch
				{
					// Any exception in the online phase, including failures of blocking .Result
					// calls, ends the method with DownloadFailed.
					return CommissioningStrings.DownloadFailed;
				}
			}

			//Realiza a descompacatação do arquivo obtido no download se existir
			var localPackages = GetLocalPackages(pathsProvider);
			// An archive downloaded in an earlier offline-interrupted run is also picked up here.
			if (localPackages != null && localPackages.Count() > 0)
			{
				//Extrai arquivo mais recente
				var fileLatest = localPackages.OrderByDescending(item => item).FirstOrDefault();
				try
				{
					// The extraction methods' messages are ignored; success is judged below by
					// whether VersionFolder exists.
					switch (Path.GetExtension(fileLatest))
					{
						case LZMA_FILE_EXTENSION:
							using (var packageStream = new FileStream(fileLatest, FileMode.Open, FileAccess.Read))
								UntarLZMAFile(pathsProvider, packageStream);
							break;
						case TAR_FILE_EXTENSION:
							using (var packageStream = new FileStream(fileLatest, FileMode.Open, FileAccess.Read))
								UntarFile(pathsProvider, packageStream);
							break;
						case ZIP_FILE_EXTENSION:
							using (var packageStream = new FileStream(fileLatest, FileMode.Open, FileAccess.Read))
								UnzipFile(pathsProvider, packageStream);
							break;
					}

					//Substitui informações de pacote corrente
					if (Directory.Exists(pathsProvider.VersionFolder) && File.Exists(pathsProvider.PackageInfoFilePath))
					{
						// The staged package info becomes the manifest only when extraction
						// produced a folder, which keeps the manifest and the folder in step.
						if (File.Exists(pathsProvider.ManifestFilePath))
						{
							File.Delete(pathsProvider.ManifestFilePath);
						}

						FileUtils.MoveSafe(pathsProvider.PackageInfoFilePath, pathsProvider.ManifestFilePath, true);
					}
				}
				catch
				{
					// Failures while opening, extracting or swapping the manifest are reported as
					// UnzipFailed.
					return CommissioningStrings.UnzipFailed;
				}
				finally
				{
					// The archive is deleted whether or not extraction worked, so a bad archive is
					// not reused; the next update downloads again.
					if (File.Exists(fileLatest))
					{
						File.Delete(fileLatest);
					}
				}
			}

			//cria arquivo de informação por pasta no servidor
			if (fileInfo != null)
            {
                 // Entries are grouped by the first segment of PacketPath, split on the platform
                 // separator, so on Windows "docs\a.pdf" goes to
                 // "<VersionFolder>\docs\.filesInfo.txt". Paths without a segment fall under ""
                 // and land in the VersionFolder root. Groups whose target would leave
                 // VersionFolder, such as "..", are skipped.
                 fileInfo.FileListInfo
					.GroupBy(f => f.PacketPath.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty)
					.Where(g => IsInsideFolder(pathsProvider.VersionFolder, Path.Combine(pathsProvider.VersionFolder, g.Key, FILES_INFO)))
					.ForEach(g => File.WriteAllText(Path.Combine(pathsProvider.VersionFolder, g.Key, FILES_INFO), JsonConvert.SerializeObject(new PacketFileInfoResponse(g.ToArray()))));
            }


			//Apaga arquivo lock se ouve êxito na cópia final
			if (File.Exists(pathsProvider.ManifestFilePath) && File.Exists(pathsProvider.PackageLockFilePath))
			{
				// Success requires the manifest; the lock created at the start is removed here, so
				// the next call skips the invalid-package cleanup.
				File.Delete(pathsProvider.PackageLockFilePath);
				return null;
			}
			else
			{
				//Remove pasta para dar oportunidade de tentar mais tarde
				if (Directory.Exists(pathsProvider.VersionFolder))
				{
					// Without a manifest, the partial folder is removed so
					// DeleteInvalidPackageFolder and the next call start over.
					Directory.Delete(pathsProvider.VersionFolder, true);
				}

				// The message separates lost connectivity from content that downloaded but did not
				// install.
				if (!platformService.IsConnected(5000))
				{
					return CommissioningStrings.UnableToDownloadContent + Environment.NewLine + CommissioningStrings.PleaseCheckYourInternetConnection;
				}
				else
				{
					return CommissioningStrings.InvalidContent;
				}
			}
		}

		/// <summary>
		/// Loads the installed manifest; callers treat null as "nothing installed".
		/// </summary>
		public static ProductManifest GetCurrentRevision(WorkspacePathsProvider pathsProvider)
		{
			return ProductManifest.Load(pathsProvider.ManifestFilePath);
		}

		/// <summary>
		/// Loads the package info staged before a download; it is moved over the manifest after a
		/// successful extraction.
		/// </summary>
		public static ProductManifest GetLocalPackageRevision(WorkspacePathsProvider pathsProvider)
		{
			return ProductManifest.Load(pathsProvider.PackageInfoFilePath);
		}

		/// <summary>
		/// Because the manifest is written last during installation, a folder without one is a
		/// partial install.
		/// </summary>
		public static void DeleteInvalidPackageFolder(WorkspacePathsProvider pathsProvider)
		{
			// Caso não exista o arquivo de manifesto mas exista a pasta de pacote, 
			// então a pasta deverá ser apagada como medida de correção de inconsistências
			if (Directory.Exists(pathsProvider.VersionFolder) && !File.Exists(pathsProvider.ManifestFilePath))
			{
				Directory.Delete(pathsProvider.VersionFolder, true);
			}
		}

		/// <summary>
		/// The lock's presence marks an unfinished run, so FullClear also removes the lock itself.
		/// </summary>
		public static void DeleteInvalidPackages(WorkspacePathsProvider pathsProvider)
		{
			//Deleta enquanto arquivo lock existe
			if (File.Exists(pathsProvider.PackageLockFilePath))
			{
				DeletePackages(pathsProvider, true);
			}
		}

		/// <summary>
		/// Deletes files directly in ProductPath whose full path starts with VersionFolder plus
		/// ".", such as "&lt;VersionFolder&gt;.zip", ".zip.tmp" or the lock. The lock is kept
		/// unless FullClear is true.
		/// </summary>
		public static void DeletePackages(WorkspacePathsProvider pathsProvider, bool FullClear = false)
		{
			if (Directory.Exists(pathsProvider.ProductPath))
			{
				Directory
					.GetFiles(pathsProvider.ProductPath)
					.Where(file => file.StartsWith(pathsProvider.VersionFolder + "."))
					.ForEach(file =>
					{
						if (FullClear || file != pathsProvider.PackageLockFilePath)
						{
							File.Delete(file);
						}
					});
			}
		}

		/// <summary>
		/// Examples: "v1.2" gives "1.2"; "ABC_v1.2" gives "1.2"; "ABC_v1_v2" gives "2" (the text
		/// after the last "_v"); "v1_2" gives null because it has "_" but no "_v".
		/// </summary>
		public static string GetVersionFromName(string name)
		{
			if (name.StartsWith(VERSION_PREFIX) && !name.Contains(SEPARATOR))
			{
				return name.Substring(VERSION_PREFIX.Length);
			}
			else if (name.Contains(PACKAGE_FILE_VERSION_PREFIX))
			{
				return name.Split(new[] {PACKAGE_FILE_VERSION_PREFIX}, StringSplitOptions.None).Last();
			}
			return null;
		}

		/// <summary>
		/// Cuts at the last "_", not at "_v", so "AB_CD_v1.2" gives "AB_CD" while "AB_v1_2" gives
		/// "AB_v1"; names without "_v", such as "v1.2", give null.
		/// </summary>
		public static string GetMachineCodeFromName(string name)
		{
			if (name.Contains(PACKAGE_FILE_VERSION_PREFIX))
			{
				return name.Substring(0, name.LastIndexOf(SEPARATOR));
			}
			return null;
		}

		/// <summary>
		/// Builds a provider for each cached package under CloudCacheDir. Vendor folders qualify
		/// only when their name is two GUID-length parts with one character between, without
		/// checking that character or the GUID format. Each version subfolder adds one provider, as
		/// does each archive with a sibling ".xml" file and each ".lock" file; duplicates are then
		/// removed.
		/// </summary>
		public static IList<WorkspacePathsProvider> GetAllLocalManagedPaths()
		{
			var pathsProviders = new List<WorkspacePathsProvider>();

			// Guid.Empty in its default format is 36 characters, so qualifying folder names are 73
			// characters long.
			int guidLength = Guid.Empty.ToString().Length;
			foreach (string vendorFolder in Directory.GetDirectories(CommissioningConstants.CloudCacheDir, "*", SearchOption.TopDirectoryOnly))
			{
				string folderName = Path.GetFileName(vendorFolder);
				if (folderName.Length == guidLength * 2 + 1)
				{
					var productId = folderName.Substring(0, guidLength);
					var vendorId = folderName.Substring(folderName.Length - guidLength);

					foreach (string versionFolder in Directory.GetDirectories(vendorFolder, "*", SearchOption.TopDirectoryOnly))
					{
						var pathsProvider = new WorkspacePathsProvider() { AppFolder = CommissioningConstants.CloudCacheDir };
						pathsProvider.SetProductPath(productId, vendorId, GetVersionFromName(Path.GetFileName(versionFolder)), GetMachineCodeFromName(Path.GetFileName(versionFolder)));
						pathsProviders.Add(pathsProvider);
					}
					foreach (string file in Directory.GetFiles(vendorFolder, "*", SearchOption.TopDirectoryOnly))
					{
						// && binds tighter than ||, so a .lock file qualifies even without an .xml
						// sibling, while archives need one.
						if (MANAGED_CLOUD_EXTENSIONS.Any(extension => Path.GetExtension(file) == extension) && File.Exists(Path.ChangeExtension(file, ".xml")) ||
							Path.GetExtension(file) == ".lock")
						{
							var pathsProvider = new WorkspacePathsProvider() { AppFolder = CommissioningConstants.CloudCacheDir };
							// The extension is stripped first, so "ABC_v1.2.zip" is parsed as
							// "ABC_v1.2".
							pathsProvider.SetProductPath(productId, vendorId, GetVersionFromName(Path.GetFileNameWithoutExtension(file)), GetMachineCodeFromName(Path.GetFileNameWithoutExtension(file)));
							pathsProviders.Add(pathsProvider);
						}
					}
				}
			}
			// DistinctBy keeps the first match, and folders are scanned before files, so a
			// provider built from a folder wins over one built from an archive with the same key.
			return pathsProviders.DistinctBy(item => item.OemId + "-" + item.ProductId + "-" + item.ProjectVersion + "-" + item.MachineCode).ToList();
		}

		/// <summary>
		/// A file matches only if removing its last extension leaves exactly VersionFolder:
		/// "&lt;VersionFolder&gt;.zip" matches, but "&lt;VersionFolder&gt;.zip.tmp" and the lock
		/// file do not.
		/// </summary>
		public static IList<string> GetLocalPackages(WorkspacePathsProvider pathsProvider)
		{
			if (Directory.Exists(pathsProvider.ProductPath))
			{
				return Directory
					.GetFiles(pathsProvider.ProductPath)
					.Where(file => Path.ChangeExtension(file, null) == pathsProvider.VersionFolder && MANAGED_CLOUD_EXTENSIONS.Any(extension => Path.GetExtension(file) == extension)) //Somente arquivos que tenham o nome da pasta original e extensão válida
					.ToList();
			}
			else
			{
				return new List<string>();
			}
		}

        /// <summary>
        /// Reports whether the server has a packet that differs from the current package, and
        /// outputs its revision id, or -1 when no packet is found. A staged download counts as
        /// current only when no lock remains, since the lock marks an unfinished run. Offline or
        /// failed listing returns false.
        /// </summary>
        public static bool UpdateAvailable(WorkspacePathsProvider pathsProvider, out int PacketRevisionID, string environment, string tenant, string token)
        {
            //Se uma atualização foi baixada mas ainda não foi substituída
            var manifest = GetCurrentRevision(pathsProvider);
            var packageManifest = GetLocalPackageRevision(pathsProvider);
            if (packageManifest != null)
            {
                if (manifest?.ProjectVersion != packageManifest?.ProjectVersion || manifest?.PackageRevision != packageManifest?.PackageRevision)
                {
                    //Se não existe o lock, então uma atualização foi baixada mas ainda não foi aplicada
                    if (!File.Exists(pathsProvider.PackageLockFilePath))
                    {
                        manifest = packageManifest;
                    }
                }
            }

            var packet = ListPackets(pathsProvider, environment, tenant, token);
            PacketRevisionID = packet?.PacketRevisionID ?? -1;
            return packet != null && (manifest == null ||
                   string.Compare(manifest.ProjectVersion, packet.ProjectVersion, true) != 0 ||
                   string.Compare(manifest.PackageRevision, packet.RevisionCode, true) != 0);
        }
    }
}
