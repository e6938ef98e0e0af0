/*
 * Opens the export, publish and import dialogs around SolutionExportForm, and turns a solution's
 * XML plus a dictionary of file contents into a flat map from output keys, mostly under
 * "tpe/dynamic/msgcenter/", to file contents. exportSolution copies the listed files into fileMap
 * and expands task files. It may offer to download files it could not find, then passes each
 * solution entry to exportProject, extractData or extractDataStreaming, which split mcdata/mcfile
 * payloads into entries through saveFile. fileMap, wrfMap, ruleFolder and solutionName are
 * instance state that exportSolution resets and the helpers fill. The Task-returning helpers run
 * on the thread pool and finish through a TaskCompletionSource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using SolmeNex.Forms.Export;
using SolmeNex.Interfaces;
using SolmeNex.Serialization;
using StringExtensions = SolmeNex.Core.StringExtensions;
using TaskDialogInterop;
using Window = System.Windows.Window;

namespace SolmeNex.Export
{
	/// <summary>
	/// Holds per-export state in its fields, so one instance keeps only the output of its latest
	/// exportSolution call; starting a second export on the same instance clears the first one's
	/// map.
	/// </summary>
	public class SolutionExport
	{
		private ISolutionManager solutionManager;
		/// <summary>
		/// Read by exportSolution's data-map stage, AddXSLT, GetOverlayName and the .py branches of
		/// the extract methods; exportSolution and the Process* methods overwrite it.
		/// </summary>
		public ISolutionManager SolutionManager
		{
			get => this.solutionManager;
			set => this.solutionManager = value;
		}
		/// <summary>
		/// Set at the start of exportSolution to the current solution definition's SolName, or to
		/// the fileName argument when no definition is loaded; used as the last fallback for
		/// workflow and XSLT folder names.
		/// </summary>
		private string solutionName;
		/// <summary>
		/// Reset to null on every export and set from the solution root's "rulefolder" attribute
		/// when that is non-empty; while non-null it replaces the per-file folder name in most
		/// output paths built below.
		/// </summary>
		private string ruleFolder = null;
		/// <summary>
		/// Shows the export dialog for raw service files, keyed by file and then by inner name,
		/// with "Next" as the form's action label; here the manager is kept on this instance and
		/// not handed to the form.
		/// </summary>
		public void ProcessRawServiceExport(string name, Dictionary<string, Dictionary<string, string>> RSFiles, ISolutionManager sol)
		{
			SolutionExportForm sef = new SolutionExportForm(Forms.Export.Mode.Export);

			SolutionManager = sol;
			sef.SetSolutionName(name);
			sef.InitRSForm(RSFiles, "Next");

			PopupShowConfig showConfig = new PopupShowConfig
			{
				caption = "Export Feed",
				content = sef,
				widthByParentPercent = 0.8,
				heightByParentPercent = 0.8,
				isResizable = true,
				isMovable = true,
				isWithScroller = false,
				isAlwaysInCenter = false
			};
			// The "as" cast yields null when the active window does not implement
			// IWindowCanPopupGlobalChildWindow; the same pattern is used by every popup below.
			PopupGlobalChildWindow.Show(Utils.ActiveWindow as IWindowCanPopupGlobalChildWindow, showConfig);
		}
		
		/// <summary>
		/// Same dialog in Publish mode with the "Publish" label; the manager is given to the form
		/// through its property, and this instance's SolutionManager is left as it was.
		/// </summary>
		public void ProcessRawServicePublish(string name, Dictionary<string, Dictionary<string, string>> RSFiles, ISolutionManager sol)
		{
			SolutionExportForm sef = new SolutionExportForm(Forms.Export.Mode.Publish);
			
			sef.SolutionManager = sol;
			sef.SetSolutionName(name);
			sef.InitRSForm(RSFiles, "Publish");
			
			PopupShowConfig showConfig = new PopupShowConfig
			{
				caption = "Publish Feed",
				content = sef,
				widthByParentPercent = 0.8,
				heightByParentPercent = 0.8,
				isResizable = true,
				isMovable = true,
				isWithScroller = false
			};
			PopupGlobalChildWindow.Show(Utils.ActiveWindow as IWindowCanPopupGlobalChildWindow, showConfig);
		}
		
		/// <summary>
		/// Opens the solution publish dialog; the manager is stored both here and on the form, and
		/// the optional addition and attachment lists are passed through unchanged, null included.
		/// </summary>
		public void ProcessPublish(ISolutionManager solutionManager, IEnumerable<string> Additions = null, IEnumerable<string> Attachments = null)
		{
			SolutionExportForm sef = new SolutionExportForm(Forms.Export.Mode.Publish);
			
			SolutionManager = solutionManager;
			sef.SetSolutionManager(solutionManager);
			
			//set files to export
			sef.SetAdditions(Additions);
			sef.SetAttachments(Attachments);
			
			// Initialisation runs only after the manager and both file lists have been handed to
			// the form.
			sef.InitForm();

			PopupShowConfig showConfig = new PopupShowConfig
			{
				caption = "Publish Solution",
				content = sef,
				widthByParentPercent = 0.8,
				heightByParentPercent = 0.8,
				isResizable = true,
				isMovable = true,
				isWithScroller = false
			};
			PopupGlobalChildWindow.Show(Utils.ActiveWindow as IWindowCanPopupGlobalChildWindow, showConfig);
		}
		
		/// <summary>
		/// Same sequence as ProcessPublish but in Export mode, and the popup is not forced to stay
		/// centred.
		/// </summary>
		public void ProcessExport(ISolutionManager solutionManager, IEnumerable<string> Additions = null, IEnumerable<string> Attachments = null)
		{
			SolutionExportForm sef = new SolutionExportForm(Forms.Export.Mode.Export);
			
			SolutionManager = solutionManager;
			sef.SetSolutionManager(solutionManager);
			
			//set files to export
			sef.SetAdditions(Additions);
			sef.SetAttachments(Attachments);
			
			sef.InitForm();

			PopupShowConfig showConfig = new PopupShowConfig
			{
				caption = "Export",
				content = sef,
				widthByParentPercent = 0.8,
				heightByParentPercent = 0.8,
				isResizable = true,
				isMovable = true,
				isWithScroller = false,
				isAlwaysInCenter = false
			};
			PopupGlobalChildWindow.Show(Utils.ActiveWindow as IWindowCanPopupGlobalChildWindow, showConfig);
		}

		/// <summary>
		/// Import needs no solution manager; the form is initialised straight away and shown in a
		/// smaller popup, half the parent's width and 60% of its height.
		/// </summary>
		public void ProcessImport()
		{
			SolutionExportForm sef = new SolutionExportForm(Forms.Export.Mode.Import);
			sef.InitForm();
			
			PopupShowConfig showConfig = new PopupShowConfig
			{
				caption = "Import",
				content = sef,
				widthByParentPercent = 0.5,
				heightByParentPercent = 0.6,
				isResizable = true,
				isMovable = true,
				isWithScroller = false,
				isAlwaysInCenter = false
			};
			PopupGlobalChildWindow.Show(Utils.ActiveWindow as IWindowCanPopupGlobalChildWindow, showConfig);
		}
		
		/// <summary>
		/// The form is built and initialised in every case, but it is only shown when the solution
		/// cache reports it has loaded; otherwise the call returns with nothing on screen.
		/// </summary>
		public void ProcessMultiExport()
		{
			SolutionExportForm sef = new SolutionExportForm(Forms.Export.Mode.MultiExport);
			sef.InitForm();
			
			if (FileCache.Instance.IsSolutionsCacheLoaded)
			{
				PopupShowConfig showConfig = new PopupShowConfig
				{
					caption = "Build stream package for many solutions",
					content = sef,
					widthByParentPercent = 0.4,
					heightByParentPercent = 0.5,
					isResizable = true,
					isMovable = true,
					isWithScroller = false,
					isAlwaysInCenter = false
				};
				PopupGlobalChildWindow.Show(Utils.ActiveWindow as IWindowCanPopupGlobalChildWindow, showConfig);
			}
		}
		
		/// <summary>
		/// Shows a manual export dialog filled from the caller's nested dictionary instead of from
		/// a solution manager.
		/// </summary>
		public void ProcessManualExport(Dictionary<string, Dictionary<string,string>> data)
		{
			SolutionExportForm sef = new SolutionExportForm(Forms.Export.Mode.ManualExport);
			sef.InitManualForm(data);
			
			PopupShowConfig showConfig = new PopupShowConfig
			{
				caption = "Export Dialog",
				content = sef,
				widthByParentPercent = 0.8,
				heightByParentPercent = 0.8,
				isResizable = true,
				isMovable = true,
				isWithScroller = false,
				isAlwaysInCenter = false
			};
			PopupGlobalChildWindow.Show(Utils.ActiveWindow as IWindowCanPopupGlobalChildWindow, showConfig);
		}
		
		/// <summary>
		/// Runs a multi-solution export without user selection: every name is added to a new
		/// TreeModel as checked, the export starts on the thread pool, and a small modal window
		/// shows the form meanwhile. Because ShowDialog blocks, the method returns only after that
		/// window closes.
		/// </summary>
		public void ProcessManualMultiExport(string[] solutionNames, string pathToSave, string mainFileName = "Main_Package", string packageDescription = "", bool skipStreamPath = true, bool isPublishing = false, bool skipDataMasksSearch = false, Window owner = null)
		{
			// With no owner given, the window is owned by the currently active window, so
			// CenterOwner places it over that window.
			if (owner == null) owner = Utils.ActiveWindow;
			SolutionExportForm sef = new SolutionExportForm(Forms.Export.Mode.ManualExport);
			TreeModel tm = new TreeModel();
			// Switches the form to its lite loading layout and collapses the controls and warning
			// grids before the window is shown.
			sef.CurrentDialogName = SolutionExportForm.DialogName.LITE_LOADING_DIALOG;
			sef.ControlsGrid.Visibility = Visibility.Collapsed;
			sef.WarningGrid.Visibility = Visibility.Collapsed;
		
			if (tm != null)
			{
				tm.ClearSolutions();
				foreach (string s in solutionNames)
				{
					tm.Solutions.Add(new SolutionListViewItem()
					{
						FileName = s,
						IsChecked = true

					});
				}
			}
		
			// The task is started but not awaited, so the export already runs when the window
			// appears, and any exception it throws is not observed by this method.
			Task.Run(() => sef.ExecuteManualMultiExport(tm, solutionNames, pathToSave, mainFileName, packageDescription, skipStreamPath, isPublishing, skipDataMasksSearch));
		
			Window wnd = new Window()
			{
				Title = "Export...",
				Content = sef,
				Width = 400,
				Height = 180,
				MinWidth = 400,
				MinHeight = 180,
				ResizeMode = ResizeMode.NoResize,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				Owner = owner
			};
			// The handler resets the form's progress flag when the window closes, whether or not
			// the export has finished.
			wnd.Closed += ShowConfig_Closed;
			wnd.ShowDialog();
		}

		/// <summary>
		/// Detaches itself first so the handler cannot keep the window referenced, then clears
		/// IsInProgress on the hosted SolutionExportForm; the "as" cast expects the sender to be a
		/// Window.
		/// </summary>
		private void ShowConfig_Closed(object sender, EventArgs e)
		{
			var window = sender as Window; 
			window.Closed -= ShowConfig_Closed;
			if (window.Content is SolutionExportForm form)
			{
				form.IsInProgress = false;
			}
		}

		/// <summary>
		/// Downloads the solution cache into the solution folder, then refills the model with one
		/// unchecked entry per file found there. Names become relative by removing the folder
		/// prefix: with folder "C:\c\sln\" the file "C:\c\sln\A.ejmsln" becomes "A.ejmsln", the
		/// form the file-list helpers below append to SolutionFolder.
		/// </summary>
		public void refreshSolutionsFolder(TreeModel model)
		{
			try
			{
				FileCache.Instance.DownloadSolutionsCache(FileCache.Instance.SolutionFolder);
				string[] files = Directory.GetFiles(FileCache.Instance.SolutionFolder);
				if (model != null)
				{
					model.ClearSolutions();
					foreach (string f in files)
					{
						model.Solutions.Add(new SolutionListViewItem()
						{ 
							FileName = f.Replace(FileCache.Instance.SolutionFolder, ""),
							IsChecked = false
						});
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, in the download or the directory listing, is reported and the model
				// is left as it was at that point.
				Utils.ReportException(ex, null);
			}
		}
		
		/// <summary>
		/// Synchronous variant: downloads the cache and validates the cache folder, swallowing
		/// every exception so the caller always continues.
		/// </summary>
		public void ManualRefreshSolutionsFolder(TreeModel model, string[] names)
		{
			try
			{
				FileCache.Instance.DownloadSolutionsCacheSync(FileCache.Instance.SolutionFolder);
				FileCache.Instance.ValidateCacheFolder();
			}
			catch
			{
				// ignored
			}
		}

		/// <summary>
		/// Maps each checked .ejmsln item to the paths listed under its single "files" element.
		/// Each solution is read inside its own try, so an unreadable file, a missing path
		/// attribute or more than one "files" element drops only that solution from the result. The
		/// task always completes with a result and is never faulted.
		/// </summary>
		public Task<Dictionary<string, List<string>>> getSolutionsFilesList(TreeModel tm)
		{
			var tcs = new TaskCompletionSource<Dictionary<string, List<string>>>();
			Task.Run(() =>
			{
				Dictionary<string, List<string>> tempSols = new Dictionary<string, List<string>>();
				// Only checked items whose name ends in ".ejmsln" are read; other checked files
				// are ignored.
				IEnumerable<SolutionListViewItem> checkedSolutions = tm.Solutions.Where(x => x.IsChecked == true && x.FileName.EndsWith(".ejmsln"));
				foreach (SolutionListViewItem s in checkedSolutions)
				{
					try
					{
						// we parse solution file to read all files that it contains
						List<string> files = new List<string>();
						XDocument xs = XDocument.Load(FileCache.Instance.SolutionFolder + s.FileName);
						// SingleOrDefault throws when a solution has more than one "files"
						// element, which sends that solution to the empty catch below.
						XElement elem = xs.Descendants("files").SingleOrDefault();
						if (elem != null)
						{
							IEnumerable<XElement> fl = elem.Descendants();
							foreach (XElement xe in fl)
							{
								// Paths of seven characters or fewer are skipped, so "/a.xml" (six
								// characters) is never listed. The duplicate test compares the raw
								// attribute, before the "brilelin" parts are stripped.
								if (!files.Contains(xe.Attribute("path").Value) && xe.Attribute("path").Value.Length > 7)
								{
									// Both "/brilelin" and "brilelin/" forms are removed, so stored
									// paths are relative to the brilelin root.
									files.Add(xe.Attribute("path").Value.Replace("/brilelin", "").Replace("brilelin/", ""));
								}
							}
						}

						tempSols.Add(s.FileName, files);
					}
					catch
					{
					}
				}

				tcs.SetResult(tempSols);
			});
			return tcs.Task;
		}
		
		/// <summary>
		/// Collects a single de-duplicated list of "addition" and "attach" paths across all checked
		/// solutions; unlike getSolutionsFilesList, only the "/brilelin" form is removed here.
		/// </summary>
		public Task<List<string>> getAdditionFilesList(TreeModel tm)
		{
			var tcs = new TaskCompletionSource<List<string>>();
			Task.Run(() =>
			{
				List<string> files = new List<string>();
				IEnumerable<SolutionListViewItem> checkedSolutions = tm.Solutions.Where(x => x.IsChecked == true && x.FileName.EndsWith(".ejmsln"));
				foreach (SolutionListViewItem s in checkedSolutions)
				{
					try
					{
						XDocument xs = XDocument.Load(FileCache.Instance.SolutionFolder + s.FileName);
						XElement elem = xs.Descendants("files").SingleOrDefault();
						if (elem != null)
						{
							foreach (XElement xe in elem.Descendants())
							{
								if (xe.Name.LocalName == "addition" || xe.Name.LocalName == "attach")
								{
									// An addition with an empty path is skipped; a missing path
									// attribute throws and drops the rest of that solution's
									// entries.
									if (!String.IsNullOrEmpty(xe.Attribute("path").Value) && !files.Contains(xe.Attribute("path").Value))
									{
										files.Add(xe.Attribute("path").Value.Replace("/brilelin", ""));
									}
								}
							}
						}
					}
					catch
					{
					}
				}

				tcs.SetResult(files);
			});
			return tcs.Task;
		}

		/// <summary>
		/// Sends every file listed for the given tasks to the cache service in one "Getfiles"
		/// request and unpacks the zipped reply into the local cache folder, keeping the paths. The
		/// returned string is always empty; a negative reply or any exception faults the task
		/// instead.
		/// </summary>
		public Task<string> refreshTasksFolder(Dictionary<string, List<string>> tasks)
		{
			var tcs = new TaskCompletionSource<string>();
			Task.Run(() =>
			{
				string result = "";
				List<string> fullList = new List<string>();
				//unpacking tasks and adding files from locations to common list
				foreach (KeyValuePair<string, List<string>> tsk in tasks)
				{
					string folderName = "";
					foreach (string fileName in tsk.Value)
					{
						if (String.IsNullOrEmpty(folderName))
						{
							fullList.Add(fileName);
						}
						else
						{
							fullList.Add(fileName.Replace("/ejmtsk/", folderName));
						}
					}
				}

				FileManager fm = new FileManager();
				try
				{
					string fList = "";
					foreach (string s in fullList)
					{
						// The request is a space-separated list of single-quoted names, so paths
						// containing a space are left out; ["a.xml", "b c.xml"] gives "'a.xml' ".
						if (!s.Contains(" "))
						{
							fList += "'" + s + "' ";
						}
					}

					// When nothing is left to request, the task completes with the empty result
					// and the service is never called.
					if (String.IsNullOrEmpty(fList))
					{
						tcs.SetResult(result);
						return;
					}
					string[] readMessage = {"Getfiles", fList, "Eispath", "All"};
					Task<WSWelriLorAnsw> wsa = WSWelriLor.WSCacheAPI(readMessage, "");
					// Reading Result blocks this pool thread until the service replies.
					if (wsa.Result.isNegative)
					{
						tcs.SetException(new Exception(wsa.Result.message));
					}
					else
					{
						string data = wsa.Result.message;
						// The reply message is base64 text of a zip; it is decoded, unzipped, and
						// the archive's files are written under AppScopeStorage plus the cache
						// folder.
						byte[] bytesData = Convert.FromBase64String(data);
						Utils.UnzipFilesFromCacheWithSavingPaths(Utils.UnzipToBytes(bytesData), $"{ZenraRel.AppScopeStorage + FileCache.Instance.CacheFolder}", fullList);
					}

					tcs.SetResult(result);
				}
				catch (Exception e)
				{
					tcs.SetException(e);
				}
			});
			return tcs.Task;
		}
		
		/// <summary>
		/// Output of exportSolution: output key to content, XML text for parsed files and base64
		/// for binary additions or downloads. saveFile keeps the first value written for a key,
		/// while direct Add calls throw on a repeated key.
		/// </summary>
		private Dictionary<string, string> fileMap = new Dictionary<string, string>();
		/// <summary>
		/// Workflow-reference content keyed by its name without extension, filled from .ejmwf
		/// payloads and from excluded workflows; exportSolution hands it to the data-map generator.
		/// </summary>
		private Dictionary<string, string> wrfMap = new Dictionary<string, string>();

		/// <summary>
		/// Builds, per task key, the list of files each task file references. A file found in the
		/// local cache is read from disk; otherwise it is fetched with WSDownloadFile. Failures of
		/// a single file are swallowed, so the task always completes with every key present.
		/// </summary>
		public Task<Dictionary<string, List<string>>> getTasksForCompilationFolder(Dictionary<string, List<string>> tasks)
		{
			var tcs = new TaskCompletionSource<Dictionary<string, List<string>>>();
			Task.Run(() =>
			{
				Dictionary<string, List<string>> finalTasksList = new Dictionary<string, List<string>>();
				foreach (KeyValuePair<string, List<string>> tsk in tasks)
				{
					List<string> filesFromTask = new List<string>();
					foreach (string xe in tsk.Value)
					{
						try
						{
							// The local cache copy wins; the continue after parsing it skips the
							// download entirely.
							if (File.Exists($"{ZenraRel.AppScopeStorage + FileCache.Instance.CacheFolder}" + xe))
							{
								XDocument data = XDocument.Load($"{ZenraRel.AppScopeStorage + FileCache.Instance.CacheFolder}" + xe);
								XElement elem = data.Descendants("files").SingleOrDefault();
								if (elem == null) continue;
								IEnumerable<XElement> fl = elem.Descendants();
								foreach (XElement xe2 in fl)
								{
									// Nested task entries are rewritten to "/ejmtsk/{name}/{path}"
									// and are added even when repeated; name "T1" with path
									// "x.ejmtsk" gives "/ejmtsk/T1/x.ejmtsk".
									if (!filesFromTask.Contains(xe2.Attribute("path").Value) && !xe2.Attribute("path").Value.EndsWith(".ejmtsk"))
									{
										filesFromTask.Add(xe2.Attribute("path").Value);
									}
									else if (xe2.Attribute("path").Value.EndsWith(".ejmtsk")) //TASKS
									{
										filesFromTask.Add("/ejmtsk/" + xe2.Attribute("name").Value + "/" + xe2.Attribute("path").Value);
									}
								}

								continue;
							}

							Task<WSWelriLorAnsw> wsa = WSWelriLor.WSDownloadFile("brilelin" + xe, null, 600000, "");
							// A negative reply skips the file silently, leaving it out of the
							// task's list.
							if (wsa.Result.isNegative)
							{
								continue;
							}

							// The download arrives as base64 of zipped bytes and is decoded to
							// UTF-8 text before parsing.
							string data1 = wsa.Result.message;
							byte[] bytesData = Convert.FromBase64String(data1);
							bytesData = Utils.UnzipToBytes(bytesData);
							data1 = Encoding.UTF8.GetString(bytesData);

							// Structure files list paths relative to the task folder; each path
							// that does not already contain "/ejmtsk/" gets it as a prefix, for
							// example "a/b.xml" becomes "/ejmtsk/a/b.xml", with no de-duplication.
							if (xe.EndsWith(".ejmstr"))
							{
								XDocument data3 = XDocument.Parse(data1);
								XElement elem3 = data3.Descendants("files").SingleOrDefault();
								if (elem3 == null) continue;
								IEnumerable<XElement> fl3 = elem3.Descendants();
								foreach (XElement xe3 in fl3)
								{
									string path = xe3.Attribute("path").Value;
									if (path.Contains("/ejmtsk/"))
									{
										filesFromTask.Add(path);
									}
									else
									{
										filesFromTask.Add("/ejmtsk/" + path);
									}
								}

								continue;
							}

							XDocument data2 = XDocument.Parse(data1);
							XElement elem2 = data2.Descendants("files").SingleOrDefault();
							if (elem2 == null) continue;
							IEnumerable<XElement> fl2 = elem2.Descendants();
							foreach (XElement xe2 in fl2)
							{
								if (!filesFromTask.Contains(xe2.Attribute("path").Value) && !xe2.Attribute("path").Value.EndsWith(".ejmtsk"))
								{
									filesFromTask.Add(xe2.Attribute("path").Value);
								}
								else if (xe2.Attribute("path").Value.EndsWith(".ejmtsk")) //TASKS
								{
									filesFromTask.Add("/ejmtsk/" + xe2.Attribute("name").Value + "/" + xe2.Attribute("path").Value);
								}
							}
						}
						catch
						{
						}
					}

					finalTasksList.Add(tsk.Key, filesFromTask);
				}

				tcs.SetResult(finalTasksList);
			});
			return tcs.Task;
		}

		/// <summary>
		/// Restores the given files into the local cache through the cache service, in batches of
		/// at most 500 names per "Getfiles" request; the result string is always empty and failures
		/// fault the task.
		/// </summary>
		public Task<string> restoreFilesForCompilation(List<string> files)
		{
			var tcs = new TaskCompletionSource<string>();
			Task.Run(() =>
			{
				List<FileManager.FileInfo> tempList = new List<FileManager.FileInfo>();
				string result = "";
				foreach (string f in files)
				{
					// Each path gets a single "/brilelin" prefix for the FileInfo list, but the
					// request itself sends the paths unchanged.
					if (f.StartsWith("brilelin/") || f.StartsWith("/brilelin/"))
					{
						tempList.Add(new FileManager.FileInfo()
						{
							FileName = f
						});
					}
					else
					{
						tempList.Add(new FileManager.FileInfo()
						{
							FileName = "/brilelin" + f
						});
					}
				}

				try
				{
					// Up to 500 files go in one request; above that, the list is cut into
					// ceil(count / 500) slices.
					if (files.Count > 500) //if we have too much files
					{
						List<string> listTemp = new List<string>();
						double div = Math.Ceiling((double) files.Count / 500);
						for (int i = 0; i < div; i++)
						{
							//first 500
							string fList = "";
							int from = i * 500;
							// For 1201 files there are 3 slices: 0–499, 500–999, and 1000 with
							// count 1201 − 1000 = 201.
							int count = files.Count - from > 500 ? 500 : files.Count - from;
							List<string> files2 = files.GetRange(from, count);
							foreach (string s in files2)
							{
								fList += "'" + s + "' ";
							}

							if (String.IsNullOrEmpty(fList)) tcs.SetResult(result);
							string[] readMessage = {"Getfiles", fList, "Eispath", "All"};
							Task<WSWelriLorAnsw> wsa = WSWelriLor.WSCacheAPI(readMessage, "");
							if (wsa.Result.isNegative)
							{
								tcs.SetException(new Exception(wsa.Result.message));
							}
							else
							{
								string data = wsa.Result.message;
								byte[] bytesData = Convert.FromBase64String(data);
								// Each batch's archive is unpacked with the full file list, not
								// only the slice that was requested.
								Utils.UnzipFilesFromCacheWithSavingPaths(Utils.UnzipToBytes(bytesData), $"{ZenraRel.AppScopeStorage + FileCache.Instance.CacheFolder}", files);
							}
						}
					}
					else
					{
						string fList = "";
						foreach (string s in files)
						{
							fList += "'" + s + "' ";
						}

						// Reached with an empty list only: the task completes empty and no request
						// is sent.
						if (String.IsNullOrEmpty(fList))
						{
							tcs.SetResult(result);
							return;
						}
						string[] readMessage = {"Getfiles", fList, "Eispath", "All"};
						Task<WSWelriLorAnsw> wsa = WSWelriLor.WSCacheAPI(readMessage, "");
						if (wsa.Result.isNegative)
						{
							tcs.SetException(new Exception(wsa.Result.message));
						}
						else
						{
							string data = wsa.Result.message;
							byte[] bytesData = Convert.FromBase64String(data);
							Utils.UnzipFilesFromCacheWithSavingPaths(Utils.UnzipToBytes(bytesData), $"{ZenraRel.AppScopeStorage + FileCache.Instance.CacheFolder}", files);
						}
					}

					tcs.SetResult(result);
				}
				catch (Exception e)
				{
					tcs.SetException(e);
				}
			});
			return tcs.Task;
		}

		/// <summary>
		/// Builds the output map for one solution. It looks up "/brilelin/ejmsln/{fileName}.ejmsln"
		/// in solutionFiles and copies every listed file into fileMap, then expands task and
		/// structure files. Unless skipMissed is set, it offers to download what was missing.
		/// Finally it runs each solution entry through the extract methods and writes the workflow
		/// data map. solutionFiles is modified: files read through FileManager are added to it.
		/// warnings receives unparseable files, and skipMissed also silences exception reports.
		/// </summary>
		public Dictionary<string, string> exportSolution(string fileName, Dictionary<string, string> solutionFiles, Dictionary<string, byte[]> additions, ISolutionManager sm,
			out List<string> dataFilesDef, out List<IWSWarning> warnings, bool skipMissed = false, bool isPublishing = false, bool skipDataMasksSearch = false)
		{
			SolutionManager = sm;

			// this is for new solution API approach
			solutionName = SolutionManager != null && SolutionManager.CurrentSolutionDef != null ? SolutionManager.CurrentSolutionDef.SolName : fileName;
			List<string> missedFilesList = new List<string>();
			// Per-export state is cleared here; without it, keys from a previous export would stay
			// and saveFile, which keeps the first value, would never replace them.
			ruleFolder = null;
			fileMap.Clear();
			wrfMap.Clear();
			FileManager fm = new FileManager();

			dataFilesDef = new List<string>();
			warnings = new List<IWSWarning>();
			List<string> readyFiles = new List<string>(); //for tracking the files that are used in solution file

			try
			{
				// get the solution file (the one that issues the collection of files)
				solutionFiles.TryGetValue("/brilelin/ejmsln/" + fileName + ".ejmsln", out var solutionFileContents);

				if (String.IsNullOrEmpty(solutionFileContents))
				{
					missedFilesList.Add("/brilelin/ejmsln/" + fileName + ".ejmsln");
					// The missed list is local, so a missing solution file returns an empty
					// dictionary with nothing reported and fileMap left empty.
					return new Dictionary<string, string>(); //it's a sad reality when you found out that this solution just does not exists
				}

				XDocument xs2;
				try
				{
					xs2 = XDocument.Parse(solutionFileContents);
				}
				catch (Exception e0)
				{
					warnings.Add(new IWSWarning() {Object = "/brilelin/ejmsln/" + fileName + ".ejmsln", Message = e0.Message}); //if file can not be parsed (broken xml)
					return new Dictionary<string, string>();
				}

				// For fileName "Sol1" the key is
				// "tpe/dynamic/msgcenter/brilelin/ejmsln/Sol1.ejmsln"; the text is re-serialised
				// by XDocument, so formatting may differ from the input.
				fileMap.Add("tpe/dynamic/msgcenter/brilelin/ejmsln/" + fileName + ".ejmsln", xs2.ToString());

				// parse the solution file
				XElement elem = xs2.Descendants("files").SingleOrDefault();

				if (elem != null)
				{
					// Descendants() returns every nested element of "files", not only its direct
					// children.
					IEnumerable<XElement> fl = elem.Descendants();
					foreach (XElement xe in fl)
					{
						try
						{
							// First pass: handles entries not yet taken, except .ejmspf files
							// (which the next branch handles) and paths of seven characters or
							// fewer.
							if (!readyFiles.Contains(xe.Attribute("path").Value) && !xe.Attribute("path").Value.EndsWith(".ejmspf") && xe.Attribute("path").Value.Length > 7)
							{
								// Only when publishing, entries with Exclude="true" are left out;
								// a value Convert.ToBoolean cannot read throws to the per-entry
								// catch.
								if (isPublishing && xe.Attribute("Exclude") != null && Convert.ToBoolean(xe.Attribute("Exclude").Value))
								{
									continue;
								}

								// With additions supplied, addition and attach entries are taken
								// only from that dictionary and never reach readyFiles. With
								// additions null they fall through to the XML lookup below.
								if (xe.Name.LocalName.Equals("addition") || xe.Name.LocalName.Equals("attach")) //additional files appended by user
								{
									if (additions != null)
									{
										try
										{
											byte[] byte_data = null;
											string add_path = ("/brilelin/" + xe.Attribute("path").Value).Replace("//", "/");
											// Both forms are tried because an addition can be
											// stored with "/brilelin/../" already collapsed to "/".
											if (additions.TryGetValue(add_path, out byte_data) || additions.TryGetValue(add_path.Replace("/brilelin/../", "/"), out byte_data))
											{
												// Example: path "/../docs/a.pdf" gives add_path
												// "/brilelin/../docs/a.pdf", also tried as
												// "/docs/a.pdf", and is stored as base64 under
												// "tpe/dynamic/msgcenter/docs/a.pdf".
												fileMap.Add(("tpe/dynamic/msgcenter" + add_path).Replace("/brilelin/../", "/"), Convert.ToBase64String(byte_data));
											}
											else
											{
												missedFilesList.Add(add_path.Replace("/brilelin/../", "/"));
											}
										}
										catch
										{
										}

										continue;
									}
								}

								//trying to find file in Dictionary which we got from all the files
								XDocument data2 = null;
								string s;
								if (solutionFiles.TryGetValue("/brilelin" + xe.Attribute("path").Value, out s)) //no matter if this file is NULL, it must be consumed
								{
									// Content that is not XML throws here; the per-entry catch
									// then records a warning, because the key does exist in
									// solutionFiles.
									data2 = XDocument.Parse(s);
									fileMap.Add("tpe/dynamic/msgcenter/brilelin" + xe.Attribute("path").Value, data2.ToString());
									readyFiles.Add(xe.Attribute("path").Value);
								}
								else //if not - try to find it via FileManager
								{
									string p2 = xe.Attribute("path").Value;
									try
									{
										// Files absent from the dictionary are read through
										// FileManager; a hit is also added to solutionFiles so the
										// task pass and the extract methods find it later.
										List<FileManager.FileInfo> finfo = fm.ReadByList(new List<FileManager.FileInfo>() {new FileManager.FileInfo() {FileName = "/brilelin" + p2}}, FileManager.ProcessMode.AUTO);
										if (finfo.Count > 0)
										{
											FileManager.FileInfo fitem = finfo[0];
											data2 = XDocument.Parse(fitem.FileData);
											fileMap.Add("tpe/dynamic/msgcenter/brilelin" + p2, data2.ToString());
											readyFiles.Add(xe.Attribute("path").Value);
											solutionFiles.Add("/brilelin" + xe.Attribute("path").Value, data2.ToString());
										}
									}
									catch
									{
									}
								}
							}
							else if (xe.Attribute("path").Value.EndsWith(".ejmspf"))
							{
								// Profile files are stored as raw text; a leading "/brilelin" is
								// stripped for the lookup, and the literal content "null" is
								// neither stored nor reported as missing.
								try
								{
									string spfData = "";
									string trimPath = xe.Attribute("path").Value;
									if (trimPath.StartsWith("/brilelin"))
									{
										trimPath = trimPath.Replace("/brilelin", "");
									}

									if (solutionFiles.TryGetValue("/brilelin" + trimPath, out spfData))
									{
										if (!spfData.Equals("null"))
										{
											fileMap.Add("tpe/dynamic/msgcenter/brilelin" + xe.Attribute("path").Value.Replace("brilelin/", ""), spfData); //including .ejmspf into export
											readyFiles.Add(xe.Attribute("path").Value.Replace("brilelin/", ""));
										}
									}
									else
									{
										missedFilesList.Add(xe.Attribute("path").Value);
									}
								}
								catch
								{
								}
							}
						}
						catch (Exception e) //if file consumption has Exception
						{
							//we ignore broken files and proceed to main loop
							string lol = "";
							// Per-entry failure: a path absent from solutionFiles is reported as
							// missing, while a path that exists but could not be processed becomes
							// a warning with the exception message.
							if (!solutionFiles.TryGetValue("/brilelin" + xe.Attribute("path").Value.Replace("//", "/"), out lol))
							{
								missedFilesList.Add("/brilelin" + xe.Attribute("path").Value.Replace("//", "/"));
							}
							else
							{
								warnings.Add(new IWSWarning() {Object = "/brilelin/" + xe.Attribute("path").Value.Replace("//", "/"), Message = e.Message});
							}
						}
					}
				}

				//we can find here some tasks that was never in solution file, so we need to collect theese tasks and add all the content of this tasks to readyFiles
				
				IEnumerable<string> listTemp = readyFiles.Where(x => x.EndsWith(".ejmtsk") || x.EndsWith(".ejmstr"));
				// The snapshot is needed because readyFiles is appended to inside the loop, and a
				// List cannot be changed while it is being enumerated.
				foreach (string xe in listTemp.ToList())
				{
					string fileData = "";
					// A task already in solutionFiles was stored in fileMap by the first pass;
					// only tasks found through FileManager are added to the map here.
					if (!solutionFiles.TryGetValue("/brilelin" + xe, out fileData))
					{
						try
						{
							List<FileManager.FileInfo> finfo = fm.ReadByList(new List<FileManager.FileInfo>() {new FileManager.FileInfo() {FileName = "/brilelin" + xe}}, FileManager.ProcessMode.AUTO);
							if (finfo.Count > 0)
							{
								FileManager.FileInfo fitem = finfo[0];
								fileData = fitem.FileData;
								fileMap.Add("tpe/dynamic/msgcenter/brilelin" + xe, fileData);
								readyFiles.Add(xe);
								solutionFiles.Add("/brilelin" + xe, fileData);
							}
						}
						catch
						{
							missedFilesList.Add("/brilelin" + xe);
							continue;
						}

						if (String.IsNullOrEmpty(fileData))
						{
							missedFilesList.Add("/brilelin" + xe);
							continue;
						}
					}

					// When the FileManager read returns nothing, the task is reported as missing
					// and skipped.
					XDocument taskXml = XDocument.Parse(fileData);
					XElement taskFiles = taskXml.Descendants("files").SingleOrDefault();
					if (taskFiles != null)
					{
						IEnumerable<XElement> fileNodesFromXml = taskFiles.Descendants();
						foreach (XElement fNode in fileNodesFromXml)
						{
							try
							{
								// Include files are taken only if not already in readyFiles. Here
								// the flag is the lowercase "exclude" attribute, and an unreadable
								// flag value is ignored, so the file is kept.
								if (!readyFiles.Contains(fNode.Attribute("path").Value) && fNode.Attribute("path").Value.EndsWith(".ejminc")) // handling .ejminc
								{
									// check if this file is excluded
									try
									{
										if (fNode.Attribute("exclude") != null && Convert.ToBoolean(fNode.Attribute("exclude").Value))
										{
											continue;
										}
									}
									catch
									{
									}

									string fNodeValue = "";
									string pathInNode = fNode.Attribute("path").Value;
									if (pathInNode.StartsWith("/brilelin"))
									{
										pathInNode = pathInNode.Replace("/brilelin", "");
									}

									if (solutionFiles.TryGetValue("/brilelin" + pathInNode, out fNodeValue))
									{
										XDocument ejminc = XDocument.Parse(fNodeValue);
										// The include is stored under its original path but is not
										// added to readyFiles, so a second task that lists it
										// tries to store the same key again; that Add throws and
										// the inner catch below handles it.
										fileMap.Add("tpe/dynamic/msgcenter/brilelin" + fNode.Attribute("path").Value, ejminc.ToString());
									}
									else
									{
										missedFilesList.Add("/brilelin" + fNode.Attribute("path").Value);
									}
								}
								else if (fNode.Attribute("path").Value.EndsWith(".inc"))
								{
									// check if this file is excluded
									try
									{
										if (fNode.Attribute("exclude") != null && Convert.ToBoolean(fNode.Attribute("exclude").Value))
										{
											continue;
										}
									}
									catch
									{
									}

									string fNodeValue = "";
									string pathInNode = fNode.Attribute("path").Value;
									// Task-relative include paths are made absolute. A leading
									// "/.." is stripped, and lookups then also try the
									// "/brilelin/.." form.
									if (("/" + pathInNode.Trim().Replace('\\', '/').Trim('/')).ToLower().StartsWith("/ejmtsk/"))
									{
										pathInNode = SolutionExportForm.Path2Absolute(pathInNode);
									}
									else if (pathInNode.StartsWith("/../"))
									{
										pathInNode = pathInNode.TrimStart("/..");
									}
									
									// pathInNode "/inc/a.inc" is looked up as is, then as
									// "/brilelin/../inc/a.inc", and stored under
									// "tpe/dynamic/msgcenter/inc/a.inc", with no "brilelin"
									// segment.
									if (solutionFiles.TryGetValue(pathInNode, out fNodeValue) ||
									    (!pathInNode.StartsWith("/brilelin/") && solutionFiles.TryGetValue("/brilelin/.." + pathInNode, out fNodeValue)))
									{
										fileMap.Add("tpe/dynamic/msgcenter" + pathInNode, fNodeValue);
									}
									else
									{
										missedFilesList.Add(pathInNode);
									}
								}
								else if (fNode.Attribute("path").Value.EndsWith(".ejmstr"))
								{
									// A structure file is taken only when its path lies inside the
									// task's own folder: name "T1" accepts "/ejmtsk/T1/s.ejmstr"
									// and silently skips "/other/s.ejmstr".
									if (!fNode.Attribute("path").Value.Contains("/ejmtsk/" + fNode.Attribute("name").Value + "/"))
									{
										continue;
									}

									string data3 = "";
									string trimPath = fNode.Attribute("path").Value;
									if (trimPath.StartsWith("/brilelin"))
									{
										trimPath = trimPath.Replace("/brilelin", "");
									}

									if (solutionFiles.TryGetValue("/brilelin" + trimPath, out data3))
									{
										// Structure content that is found but empty is neither
										// stored nor reported as missing.
										if (!String.IsNullOrEmpty(data3))
										{
											fileMap.Add("tpe/dynamic/msgcenter/brilelin" + fNode.Attribute("path").Value, data3);
										}
									}
									else
									{
										missedFilesList.Add("/brilelin" + fNode.Attribute("path").Value);
									}
								}
								else if (!readyFiles.Contains(fNode.Attribute("path").Value) && !fNode.Attribute("path").Value.EndsWith(".ejmtsk"))
								{
									string f;
									string nodePath = fNode.Attribute("path").Value;
									if (nodePath.StartsWith("/brilelin"))
									{
										nodePath = nodePath.Replace("/brilelin", "");
									}

									if (solutionFiles.TryGetValue("/brilelin" + nodePath, out f))
									{
										XDocument data2 = XDocument.Parse(f);
										fileMap.Add("tpe/dynamic/msgcenter/brilelin" + fNode.Attribute("path").Value, data2.ToString());
									}
									else
									{
										try
										{
											List<FileManager.FileInfo> finfo = fm.ReadByList(new List<FileManager.FileInfo>() {new FileManager.FileInfo() {FileName = "/brilelin" + fNode.Attribute("path").Value}}, FileManager.ProcessMode.AUTO);
											if (finfo.Count > 0)
											{
												FileManager.FileInfo fitem = finfo[0];
												XDocument data2 = XDocument.Parse(fitem.FileData);
												fileMap.Add("tpe/dynamic/msgcenter/brilelin" + fNode.Attribute("path").Value, data2.ToString());
												solutionFiles.Add("/brilelin" + fNode.Attribute("path").Value,data2.ToString());
											}
										}
										catch
										{
											// Only an exception marks the file as missing; a
											// FileManager read that returns no items leaves it out
											// without notice.
											missedFilesList.Add("/brilelin" + fNode.Attribute("path").Value);
										}
									}
								}
								else if (fNode.Attribute("path").Value.EndsWith(".ejmtsk"))
								{
									// A task listed inside another task is keyed as
									// "/brilelin/ejmtsk/{name}/{path}", the same form
									// getTasksForCompilationFolder produces.
									string data3 = "";

									//here we handle tasks that are inside of another task (this should never happen, but for some reason it sometimes still does)
									if (solutionFiles.TryGetValue("/brilelin/ejmtsk/" + fNode.Attribute("name").Value + "/" + fNode.Attribute("path").Value, out data3))
									{
										XDocument data2 = XDocument.Parse(data3);
										fileMap.Add("tpe/dynamic/msgcenter/brilelin/ejmtsk/" + fNode.Attribute("name").Value + "/" + fNode.Attribute("path").Value, data2.ToString());
									}
									else
									{
										try
										{
											List<FileManager.FileInfo> finfo = fm.ReadByList(new List<FileManager.FileInfo>()
												{
													new FileManager.FileInfo()
													{
														FileName = "/brilelin/ejmtsk/" + fNode.Attribute("name").Value + "/" + fNode.Attribute("path").Value
													}
												}
												, FileManager.ProcessMode.AUTO);
											if (finfo.Count > 0)
											{
												FileManager.FileInfo fitem = finfo[0];
												XDocument data2 = XDocument.Parse(fitem.FileData);
												fileMap.Add("tpe/dynamic/msgcenter/brilelin/ejmtsk/" + fNode.Attribute("name").Value + "/" + fNode.Attribute("path").Value, data2.ToString());
												solutionFiles.Add("/brilelin/ejmtsk/" + fNode.Attribute("name").Value + "/" + fNode.Attribute("path").Value, data2.ToString());
											}
										}
										catch
										{
											missedFilesList.Add("/brilelin/ejmtsk/" + fNode.Attribute("name").Value + "/" + fNode.Attribute("path").Value);
										}
									}
								}
							}
							catch (Exception arrr2)
							{
								// Warnings name non-task files as "/brilelin/" plus their path,
								// and task or structure files by their "/brilelin/ejmtsk/{name}/"
								// location.
								if (!readyFiles.Contains(fNode.Attribute("path").Value) && !fNode.Attribute("path").Value.EndsWith(".ejmtsk"))
								{
									warnings.Add(new IWSWarning() {Object = "/brilelin/" + fNode.Attribute("path").Value, Message = arrr2.Message});
								}
								else if (fNode.Attribute("path").Value.EndsWith(".ejmtsk") || fNode.Attribute("path").Value.EndsWith(".ejmstr"))
								{
									warnings.Add(new IWSWarning() {Object = "/brilelin/ejmtsk/" + fNode.Attribute("name").Value + "/" + fNode.Attribute("path").Value, Message = arrr2.Message});
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// With skipMissed set, errors that end the collection stage are not reported;
				// processing still continues to the extraction stage.
				if (!skipMissed)
				{
					Utils.ReportException(e, null);
				}
			}

			// The prompt appears only when missing files exist, skipMissed is false and offline
			// mode is off; button index 0 is "Download".
			if (!skipMissed && missedFilesList.Count > 0 && !ZenraRel.isOfflineModeEnabled)
			{
				var dialogModel = new TaskDialogOptions()
				{
					Owner = Utils.ActiveWindow,
					Title = "Missed Files",
					Content = "Some files are missing in cache:\n\n" + string.Join("\n", missedFilesList.ToArray()) + "\n\nDownload files or ignore?",
					CustomButtons = new[] {"Download", "Ignore"},
					AllowDialogCancellation = false,
					MainIcon = VistaTaskDialogIcon.Warning
				};
				TaskDialogResult result = TaskDialog.Show(dialogModel);
				if (result.CustomButtonResult == 0)
				{
					try
					{
						List<FileManager.FileInfo> downloadedFiles = DownloadMissedFilesByList(missedFilesList); // download all missed files and move them to next solution generator step
						foreach (FileManager.FileInfo finfo in downloadedFiles)
						{
							string p = ("tpe/dynamic/msgcenter/" + finfo.FileName);
							// FileName "/brilelin/a.xml" gives
							// "tpe/dynamic/msgcenter//brilelin/a.xml", collapsed to
							// "tpe/dynamic/msgcenter/brilelin/a.xml". Binary data is stored as
							// base64, anything else as text. A key that already exists throws, and
							// the catch drops the remaining downloads.
							fileMap.Add(p.Replace("//", "/"), finfo.BinaryFileData != null && Utils.IsBinary(finfo.BinaryFileData) ? Convert.ToBase64String(finfo.BinaryFileData) : finfo.FileData);
						}
					}
					catch
					{
					}
				}
			}

			// This empty string is the solPath given to extractData, so package outputs land at
			// keys starting with "/": name "Main" of a .ejmtsk becomes "/Main.pkg".
			string data = "";

			try
			{
				string solFileContents;
				// The solution is read again from solutionFiles; if it is absent the method
				// returns a new empty dictionary instead of fileMap.
				if (!solutionFiles.TryGetValue("/brilelin/ejmsln/" + fileName + ".ejmsln", out solFileContents))
				{
					return new Dictionary<string, string>();
				}

				XDocument solutionDocument = XDocument.Parse(solFileContents);

				if (solutionDocument != null)
				{
					string mainWorkflow = null;
					IEnumerable<XElement> eXElement = solutionDocument.Descendants();
					if (eXElement != null)
					{
						// The first element in document order is the root, which carries the
						// "rulefolder" and "mainWorkflow" attributes.
						XElement solutionElement = eXElement.FirstOrDefault();
						if (solutionElement != null)
						{
							string rf = (string) solutionElement.Attribute("rulefolder") ?? "";
							if (!String.IsNullOrEmpty(rf))
							{
								ruleFolder = rf;
							}
						}

						XElement firstOrDefault = eXElement.FirstOrDefault();
						if (firstOrDefault != null)
						{
							mainWorkflow = (string) firstOrDefault.Attribute("mainWorkflow");
						}
					}

					//
					//##scan solution file filling fields in fileMap from existing in Dictionary files or downloading it from server
					//
					eXElement = eXElement.Descendants("files").Nodes().OfType<XElement>();
					foreach (XElement xe in eXElement)
					{
						string exclude = (string) xe.Attribute("Exclude");
						string filePath = (string) xe.Attribute("path");
						// Excluded entries (case-insensitive "true") are not extracted, but an
						// excluded workflow can still feed wrfMap through tryToFindDataMasks
						// unless skipDataMasksSearch is set.
						if (!String.IsNullOrEmpty(exclude) && exclude.Equals("true", StringComparison.CurrentCultureIgnoreCase))
						{
							if (!skipDataMasksSearch) tryToFindDataMasks(solutionFiles, xe);
							continue;
						}

						if (!String.IsNullOrEmpty(filePath))
						{
							filePath = filePath.Substring(filePath.LastIndexOf("/", StringComparison.Ordinal) + 1);
						}

						// Entries are dispatched by element name: "prj" goes to exportProject;
						// "file", "tskobj", "xslttranslators" and "wfinclude" go to extractData;
						// any other name is ignored. Each call has its own catch, so one failing
						// entry does not stop the rest.
						if (xe.Name.LocalName == "file")
						{
							if (xe.Attribute("main") != null)
							{
								try
								{
									extractData((string) xe.Attribute("name"), (string) xe.Attribute("path"), data, solutionFiles);
								}
								catch (Exception e)
								{
									if (!skipMissed)
									{
										Utils.ReportException(e, null);
									}
								}
							}
							else
							{
								try
								{
									extractData((string) xe.Attribute("name"), (string) xe.Attribute("path"), data, solutionFiles);
								}
								catch (Exception e)
								{
									if (!skipMissed)
									{
										Utils.ReportException(e, null);
									}
								}
							}
						}
						else if (xe.Name.LocalName == "tskobj")
						{
							try
							{
								extractData((string) xe.Attribute("name"), (string) xe.Attribute("path"), data, solutionFiles);
							}
							catch (Exception e)
							{
								if (!skipMissed)
								{
									Utils.ReportException(e, null);
								}
							}
						}
						else if (xe.Name.LocalName == "xslttranslators")
						{
							try
							{
								extractData((string) xe.Attribute("name"), (string) xe.Attribute("path"), data, solutionFiles);
							}
							catch (Exception e)
							{
								if (!skipMissed)
								{
									Utils.ReportException(e, null);
								}
							}
						}
						else if (xe.Name.LocalName == "prj")
						{
							try
							{
								exportProject((string) xe.Attribute("name"), (string) xe.Attribute("path"), solutionFiles);
							}
							catch (Exception e)
							{
								if (!skipMissed)
								{
									Utils.ReportException(e, null);
								}
							}
						}
						else if (xe.Name.LocalName == "wfinclude")
						{
							try
							{
								extractData((string) xe.Attribute("name"), (string) xe.Attribute("path"), data, solutionFiles);
							}
							catch (Exception e)
							{
								if (!skipMissed)
								{
									Utils.ReportException(e, null);
								}
							}
						}
					}

					fileMap
						.Where(f => Path.GetExtension(f.Key.ToLower()) == ".inc" && f.Key.StartsWith("tpe/dynamic/msgcenter/brilelin/ejmtsk/")) //change the INC int the tasks files name for the workflow export
						.ToList()
						.ForEach(f =>
						{
							// For every .inc under tpe/dynamic/msgcenter/brilelin/ejmtsk/, a second
							// copy is added under the rule folder when one is set, otherwise under
							// the task's own folder with that prefix stripped. Example:
							// ".../ejmtsk/T1/a.inc" with no rule folder gives "T1/a.inc". The
							// original key stays in the map as well.
							var path = !String.IsNullOrEmpty(ruleFolder) ? ("tpe/dynamic/msgcenter/" + ruleFolder) : Path.GetDirectoryName(f.Key.TrimStart("tpe/dynamic/msgcenter/brilelin/ejmtsk/"));
							path = path.Replace('\\', '/').Trim().Trim('/') + "/";
							// The copy is added with Add rather than saveFile; if the derived key
							// already exists, the exception leaves this block for the catch that
							// only writes to the console, and no data map is built.
							fileMap.Add(path + Path.GetFileName(f.Key), f.Value);
						});

					//
					//create datamaps for workflow
					//
					ExportWorkflowDataMap m3 = new ExportWorkflowDataMap(solutionName, fileMap);
					// The map file is named after the root's mainWorkflow attribute, or after
					// solutionName when that attribute is absent or empty.
					string wf = !String.IsNullOrEmpty(mainWorkflow) ? mainWorkflow : solutionName;
					List<string> autoExternalDataProcessingWFList = new List<string>(); // список оверлеев, в которых установлен флаг AUTOPROCESS_EXTERNAL_DATA равный 1 (обрабатываем внешние данные)
					IEnumerable<KeyValuePair<string,string>> wfList = fileMap.Where(f => System.IO.Path.GetExtension(f.Key.ToLower()) == ".ejmwf");
					foreach (KeyValuePair<string, string> pair in wfList)
					{
						var wb = WorksheetSerializer.Deserialize(SolutionExportForm.PrepareWorksheetFile(pair.Value, "eisdata"));
						if (wb != null)
						{
							// Only shapes whose "type" is 15 and whose "shape_datastore" is a
							// string dictionary are examined; other shapes are skipped.
							var dataShapes = wb.shapes.Where(s => (long) s.GetDefaultedValue<string, object>("type", -1L) == 15L && s.GetDefaultedValue<string, object>("shape_datastore", null) is Dictionary<string, string>);
							foreach (var dataShape in dataShapes)
							{
								string properties = ((Dictionary<string, string>) dataShape["shape_datastore"]).GetDefaultedValue<string, string>("wsProperties", null);

								if (properties != null)
								{
									Dictionary<string, string> dataStoreValues = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(properties, true);
									if (dataStoreValues != null && dataStoreValues.GetDefaultedValue<string, string>(WorkflowPropsEnum.AUTOPROCESS_EXTERNAL_DATA, null) == "1")
									{
										// A matching workflow is listed by its file name without
										// extension: a key ending in "/Main.ejmwf" adds "Main".
										autoExternalDataProcessingWFList.Add(System.IO.Path.GetFileNameWithoutExtension(pair.Key));
									}
								}
							}
						}
					}
					
					// Fills dataFilesDef through ref and returns the map text, which may be empty.
					string s4 = m3.GenerateDataMap(wrfMap, "", ref dataFilesDef, autoExternalDataProcessingWFList);
					if (!string.IsNullOrEmpty(s4))
					{
						// For wf "Main" the map is saved as
						// "tpe/dynamic/msgcenter/welrilor-2-0_workflows/Main.map".
						saveFile("tpe/dynamic/msgcenter/welrilor-2-0_workflows/" + wf + ".map", s4);
						// With API connection, force update the map chains
						SolutionManager.MapDefinitions.UpdateCurrentData(SolutionManager.CurrentSolutionDef.MainWorkflowName, s4);
					}
					else if (SolutionManager.CurrentSolutionDef.UsingWRFWorkflowGeneration)
					{
						// With WRF workflow generation, an empty map is still written as the
						// placeholder "#empty", so the map file exists either way.
						saveFile("tpe/dynamic/msgcenter/welrilor-2-0_workflows/" + wf + ".map", "#empty");
						// With API connection, force update the map chains
						SolutionManager.MapDefinitions.UpdateCurrentData(SolutionManager.CurrentSolutionDef.MainWorkflowName, s4);
					}

					if (hasXSLT)
					{
						string path = $"{ZenraRel.AppScopeStorage + FileCache.Instance.CacheFolder}";
						addXSLTInclude(path + "/ejmsln/");
					}
				}
			}
			catch (Exception ex)
			{
				// Errors in this stage only go to the console; the partly filled fileMap is still
				// returned.
				Console.WriteLine(ex.ToString());
				Console.Write(ex.StackTrace);
			}
			
			fm = null;
			// The field itself is returned, not a copy, so the next exportSolution on this
			// instance clears the dictionary the caller holds.
			return fileMap;
		}

		private bool hasXSLT = false;
		/// <summary>
		/// Adds an &lt;xsltfile&gt; entry naming the stylesheet to the first "xsltfiles" element of
		/// an overlay's .pkg entry in fileMap. The overlay is wrfName when given; otherwise it is
		/// the main workflow name, or the stylesheet's own base name under WRF generation, and
		/// solutionName when no main workflow is set. If "{overlay}.pkg" is absent, the
		/// stylesheet's base name is tried: ".../xslt/TX.xsl" looks for "TX.pkg". If that is absent
		/// too, nothing changes.
		/// </summary>
		private void AddXSLT(string name, string wrfName = "")
		{
			try
			{
				string ovl = this.solutionName;
				if (!String.IsNullOrEmpty(wrfName))
				{
					ovl = wrfName;
				}
				else if (SolutionManager != null && SolutionManager.CurrentSolutionDef != null && !String.IsNullOrEmpty(SolutionManager.CurrentSolutionDef.MainWorkflowName))
				{
					ovl = SolutionManager.CurrentSolutionDef.UsingWRFWorkflowGeneration ? Path.GetFileNameWithoutExtension(name) : SolutionManager.CurrentSolutionDef.MainWorkflowName;
				}

				if (!fileMap.ContainsKey(ovl + ".pkg"))
				{
					ovl = Path.GetFileNameWithoutExtension(name);
					if (!fileMap.ContainsKey(ovl + ".pkg"))
					{
						return;
					}
				}
				
				var doc = XDocument.Parse(fileMap[ovl + ".pkg"]);
				var node = doc.Descendants("xsltfiles").FirstOrDefault();
				if (node != null)
				{
					node.Add(new XElement("xsltfile", name));
				}
				// The package is re-serialised and written back even when no "xsltfiles" element
				// was found; any parse failure is swallowed.
				fileMap[ovl + ".pkg"] = doc.ToString();
			}
			catch
			{
				// ignored
			}
		}
		
		private static string RemoveInvalidXmlChars(string text)
		{
			var validXmlChars = text.Where(ch => XmlConvert.IsXmlChar(ch)).ToArray();
			return new string(validXmlChars);
		}

		/// <summary>
		/// VerifyXmlChars throws on the first character not allowed in XML, and on null input, and
		/// both cases return false.
		/// </summary>
		private static bool IsValidXmlString(string text)
		{
			try
			{
				XmlConvert.VerifyXmlChars(text);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Exports a project entry into "tpe/dynamic/msgcenter/" plus ruleFolder, or plus the
		/// project name when ruleFolder is null. Returns "" when the project file is not in
		/// solutionFiles and "OK" otherwise. A project without a "files" element is extracted as a
		/// single file; otherwise the first element under "files" decides.
		/// </summary>
		private string exportProject(string name, string filePath, Dictionary<string, string> solutionFiles)
		{
			XDocument xs;
			string path = filePath;

			string outFolder = name;
			string newFolder = "tpe/dynamic/msgcenter/";
			if (ruleFolder != null)
			{
				newFolder += ruleFolder;
			}
			else
			{
				newFolder += outFolder;
			}

			Console.WriteLine(">reading File(" + path + ")");

			string result0 = "OK";

			string data2 = "";
			if (!solutionFiles.TryGetValue(filePath.StartsWith("/brilelin") ? filePath : "/brilelin" + filePath, out data2))
			{
				return "";
			}
			xs = XDocument.Parse(data2);

			if (xs != null)
			{
				IEnumerable<XElement> nodelist = xs.Descendants("files");
				XElement node;

				// Count() enumerates the query once here, and it is enumerated again when the
				// first element is taken.
				if (nodelist != null && nodelist.Count() > 0)
				{
					XElement xNode = nodelist.FirstOrDefault();
					if (xNode != null)
					{
						nodelist = xNode.Descendants();
					}
				}
				else
				{
					extractData(name, filePath, newFolder, solutionFiles);
					return result0;
				}

				// Only when the first element below "files" is a "file" element are its nested
				// entries exported; any other first element exports nothing more.
				node = nodelist.FirstOrDefault();

				if (node != null && node.Name.LocalName == "file")
				{
					// Entry paths without "/" are resolved against the project path minus its
					// extension: project "/p/P1.e" with entry "a.w" gives "/p/P1/a.w". A project
					// path with no dot throws here, and the error reaches the per-entry catch in
					// exportSolution.
					string basePath = filePath.Substring(0, filePath.LastIndexOf(".",StringComparison.Ordinal)) + "/";
					IEnumerable<XElement> fileNodes = node.Descendants();
					string fileName, extension, fullPath;

					foreach (XElement n in fileNodes)
					{
						if (n.Name.LocalName == "file")
						{
							fileName = (string) n.Attribute("path");
							if (fileName.IndexOf("/", StringComparison.Ordinal) < 0)
							{
								fileName = basePath + fileName;
							}

							string name1 = (string) n.Attribute("name");
							// Structure files go through the regex-based extractor; every other
							// entry is parsed as XML by extractData.
							if (fileName.EndsWith(".ejmstr"))
							{
								extractDataStreaming(name1, fileName, newFolder, solutionFiles);
							}
							else
							{
								extractData(name1, fileName, newFolder, solutionFiles);
							}
						}
					}

					extension = filePath.Substring(filePath.LastIndexOf(".",StringComparison.Ordinal));
					fullPath = basePath + (string) node.Attribute("name") + extension;
					// Finally the project node itself is extracted as basePath + its name + the
					// project's extension, with an empty solPath, so its package key starts with
					// "/".
					extractData((string) node.Attribute("name"), fullPath, "", solutionFiles);
				}
			}

			return result0;
		}

		/// <summary>
		/// Looks up one file in solutionFiles, takes the first "mcdata" element, and writes outputs
		/// by the path's extension. Most types save a single package to solPath + "/" + fileName
		/// with a new suffix. Split types (.ejmprfi/.ejmwfi, .ejmsql/.ejmudp/.ejmstr, .ejmwf) save
		/// one entry per part and set fileName to null to skip that save. .ejmxtr is written as a
		/// stylesheet. Returns "OK", "" for missing input, or null on any exception.
		/// </summary>
		private string extractData(string name, string path, string solPath, Dictionary<string, string> solutionFiles)
		{
			try
			{
				if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(path))
				{
					Console.WriteLine("!Warning:filename " + name + " or path " + path + " are empty or null");
					return "";
				}

				string ontdoc;
				// A "/brilelin" prefix is added when absent: "/x/a.ejmwf" is looked up as
				// "/brilelin/x/a.ejmwf", while "/brilelin/x/a.ejmwf" is used unchanged.
				if (!solutionFiles.TryGetValue(path.StartsWith("/brilelin") ? path : "/brilelin" + path, out ontdoc))
				{
					return "";
				}

				// Whitespace is kept, so text nodes of spaces and newlines sit between elements;
				// this is why the code below falls back to NextNode when FirstNode is blank.
				XDocument data = XDocument.Parse(ontdoc, LoadOptions.PreserveWhitespace);

				if (path.LastIndexOf(".", StringComparison.Ordinal) < 0)
				{
					Console.WriteLine("!Warning>file " + path + " has no extension");
					return "";
				}

				string ext = path.Substring(path.LastIndexOf(".", StringComparison.Ordinal));
				if (String.IsNullOrEmpty(ext))
				{
					Console.WriteLine("!Warning>file " + path + " has no extension");
					return "";
				}

				string fileName = name;
				if (data != null)
				{
					IEnumerable<XElement> elem = data.Descendants("mcdata");

					if (elem != null)
					{
						XElement firstOrDefault = elem.FirstOrDefault();
						if (firstOrDefault != null)
						{
							// An XElement's NodeType is always Element, so every file with an
							// mcdata element enters this branch, and only .ejmxtr continues to the
							// stylesheet handling below.
							if (ext.Equals(".ejminc") || firstOrDefault.NodeType == XmlNodeType.Element)
							{
								if (!ext.Equals(".ejmxtr"))
								{
									string file = "";
									// A nested "package" element is preferred as the saved
									// content; otherwise the first non-blank child of mcdata is
									// used, and a missing NextNode throws to the method's catch.
									bool hasChildrenNode = firstOrDefault.Descendants("package").Any();
									if (hasChildrenNode)
									{
										XElement exPackageNode = firstOrDefault.Descendants("package").FirstOrDefault();
										if (exPackageNode != null)
										{
											file = exPackageNode.ToString();
										}
									}
									else
									{
										if (firstOrDefault.FirstNode != null)
										{
											file = firstOrDefault.FirstNode.ToString();
											if (String.IsNullOrEmpty(file.Trim()))
											{
												file = firstOrDefault.FirstNode.NextNode.ToString();
											}
										}
									}

									// A task without a package element also saves its second
									// mcdata child as a rule set: name "T1" with no ruleFolder
									// gives "tpe/dynamic/msgcenter/T1/T1.rsf". The package itself
									// is then saved as "T1.pkg" under solPath.
									if (ext.Equals(".ejmtsk"))
									{
										if (!firstOrDefault.Descendants("package").Any())
										{
											string f1a = firstOrDefault.FirstNode.NextNode.ToString();
											//handle "package" tree
											string outFolder2 = "tpe/dynamic/msgcenter/";
											if (ruleFolder != null)
											{
												outFolder2 += ruleFolder;
											}
											else
											{
												outFolder2 += fileName;
											}

											saveFile(outFolder2 + "/" + fileName + ".rsf", f1a);
										}

										fileName += ".pkg";
									}
									else if (ext.Equals(".ejmprfi") || ext.Equals(".ejmwfi"))
									{
										string file2 = "";

										try
										{
											XmlReader reader1 = firstOrDefault.CreateReader();

											reader1.MoveToContent();

											file2 = reader1.ReadInnerXml();
										}
										catch
										{
											try
											{
												file2 = firstOrDefault.ToString().Trim();

												file2 = file2.Substring(0, file2.IndexOf("</mcdata>"));

												file2 = file2.Substring(file2.IndexOf("<mcdata>") + "<mcdata>".Length).Trim();
											}
											catch
											{
											}
										}

										string outFolder1 = "tpe/dynamic/msgcenter/";
										string nFile1 = "";

										outFolder1 += "customer/iws";
										nFile1 = outFolder1 + "/" + fileName + ".inc";
										saveFile(nFile1, file2);
										fileName = null;
									}
									else if (ext.Equals(".ejmsql") || ext.Equals(".ejmudp") || ext.Equals(".ejmstr"))
										//For sql, udp, data strucctures(.ejmstr) might have several objects
									{
										IEnumerable<XElement> dataList = firstOrDefault.Descendants("mcfile");
										if (dataList != null)
										{
											string content = null;
											string mcFileName = null;
											string mcFileLocation = null;
											string name2 = null;
											string ext2 = null;
											foreach (XElement MCD in dataList)
											{
												if (MCD != null)
												{
													// For each mcfile the content is its first child, or
													// the next one when the first is blank text.
													content = MCD.FirstNode.ToString();

													if (String.IsNullOrEmpty(content.Trim()))
													{
														content = MCD.FirstNode.NextNode.ToString();
													}

													mcFileName = (string) MCD.Attribute("name");

													mcFileLocation = (string) MCD.Attribute("location");
													// One leading and one trailing slash are removed
													// from the location: "/rules/x/" becomes "rules/x".
													if (mcFileLocation != null && !mcFileLocation.Equals(""))
													{
														if (mcFileLocation.EndsWith("/"))
														{
															mcFileLocation = mcFileLocation.Substring(0, mcFileLocation.Length - 1);
														}

														if (mcFileLocation.StartsWith("/"))
														{
															mcFileLocation = mcFileLocation.Substring(1);
														}
													}


													name2 = mcFileName;
													ext2 = ".pkg";
													// The name is split at its last dot, and a name
													// without a dot is treated as a package: "a.b.rsf"
													// gives name2 "a.b" and ext2 ".rsf", while "Main"
													// gives "Main" and ".pkg".
													if (mcFileName.IndexOf('.') >= 0)
													{
														ext2 = mcFileName.Substring(mcFileName.LastIndexOf("."));
														name2 = name2.Substring(0, name2.LastIndexOf("."));
													}

													//##comment CDATA section before pkg file storaging in Studio
													if (ext2.Equals(".xml") && ext.Equals(".ejmstr"))
													{
														if (!String.IsNullOrEmpty(content))
														{
															content = Utils.UncommentCDATATag(content);
														}
													}

													if (ext2.Equals(".pkg"))
													{
														content = MCD.FirstNode.ToString();
														if (String.IsNullOrEmpty(content.Trim()))
														{
															content = MCD.FirstNode.NextNode.ToString();
														}

														// Packages are stored at the bare key "{name2}.pkg",
														// the key the .rsf branch and AddXSLT look up.
														saveFile(name2 + ext2, content);
													}
													else if (ext2.Equals(".rsf"))
													{
														string outFolder4 = "tpe/dynamic/msgcenter/";

														if (mcFileLocation != null && !mcFileLocation.Equals(""))
														{
															outFolder4 += mcFileLocation;
														}
														else if (ruleFolder != null)
														{
															outFolder4 += ruleFolder;
														}
														else
														{
															outFolder4 += name2;
														}

														try
														{
															string outFolder42 = "<ruleset>" + mcFileName + "</ruleset>";
															string outFolder43 = "<ruleset>" + outFolder4.Replace('\\', '/') + "/" + name2 + ext2 + "</ruleset>";
															string s = fileMap[name2 + ".pkg"];
															s = s.Replace(outFolder42, outFolder43);
															outFolder42 = "parentitemname=\"" + mcFileName + "\"";
															outFolder43 = "parentitemname=\"" + outFolder4.Replace('\\', '/') + "/" + name2 + ext2 + "\"";
															s = s.Replace(outFolder42, outFolder43);
															fileMap[name2 + ".pkg"] = s;
														}
														catch
														{
														}

														saveFile(outFolder4 + "/" + name2 + ext2, content);
													}
													else if (ext2.Equals(".xml")) //ends with xml
													{
														string outFolder4 = "tpe/dynamic/msgcenter/";

														if (mcFileLocation != null && !mcFileLocation.Equals(""))
														{
															outFolder4 += mcFileLocation;
														}
														else if (ruleFolder != null)
														{
															outFolder4 += ruleFolder;
														}
														else
														{
															outFolder4 += name2;
														}

														saveFile(outFolder4 + "/" + name2 + ext2, content);
													}
													else if (ext2.Equals(".py"))
													{
														var tempCachePath = "";
														var py_path = SolutionManager.CurrentSolutionDef.PythonModule == "core" ? Constants.PY_CORE_RULES_PATH : Constants.PY_CUSTOM_RULES_PATH;
														// The rules path of the chosen module is added first. If
														// the result does not start with "tpe/", the module
														// path chosen below is put in front of it.
														tempCachePath += $"tpe/{py_path}";
														
														if (!String.IsNullOrEmpty(SolutionManager.CurrentSolutionDef.PythonPackage))
														{
															tempCachePath += SolutionManager.CurrentSolutionDef.PythonPackage;
														}
														else
														{
															tempCachePath = tempCachePath + name2 + "/"; 
														}
                                                        
														if(!tempCachePath.Replace("\\", "/").StartsWith("tpe/"))
														{
															tempCachePath = $@"tpe/{py_path}" + tempCachePath;
														}

														// The whole mcfile element is serialised, its inner
														// text is taken with the regex helper and
														// XML-decoded, and it is saved only when the text is
														// a complete "<mcfile ...>...</mcfile>" element.
														content = MCD.ToString();
														if(content.StartsWith("<mcfile") && content.EndsWith("</mcfile>")){
															content = Utils.XMLDecode(GetXMLValue("mcfile",content));
															saveFile(tempCachePath.TrimEnd('/') + "/" + name2 + ext2, content);
														}
													}
													else
													{
														// Other types prefer the mcfile's second child when
														// there is one; otherwise the content found above is
														// kept, and empty content is not saved.
														if (MCD.Name.LocalName.Equals("mcfile") && MCD.FirstNode != null)
														{
															if (MCD.FirstNode.NextNode != null)
															{
																content = MCD.FirstNode.NextNode.ToString();
															}
														}
														else
														{
															content = MCD.ToString();
														}

														if (!content.Equals(""))
														{
															string outFolder5 = "tpe/dynamic/msgcenter/";
															if (mcFileLocation != null && !mcFileLocation.Equals(""))
															{
																outFolder5 += mcFileLocation;
															}
															else if (ruleFolder != null)
															{
																outFolder5 += ruleFolder;
															}
															else
															{
																outFolder5 += name2;
															}

															saveFile(outFolder5 + "/" + name2 + ext2, content);
														}
													}
												}
											}

											// Clearing fileName skips the single-package save at
											// the end, since every part was saved above.
											fileName = null;
										}
									}
									else if (ext.Equals(".ejmwf"))
									{
										IEnumerable<XElement> dataList1 = firstOrDefault.Descendants("mcfile");
										if (dataList1 != null)
										{
											string content = null;
											string mcFileName = null;
											string mcFileLocation = null;
											string name2 = null;
											string ext2 = null;

											foreach (XElement xe1 in dataList1)
											{
												if (xe1 != null)
												{
													content = xe1.FirstNode.ToString();
													// Unlike the branch above, a blank first child is
													// kept when there is no next node, so a one-node
													// mcfile does not throw here.
													if (String.IsNullOrEmpty(content.Trim()) && xe1.FirstNode.NextNode != null)
													{
														content = xe1.FirstNode.NextNode.ToString();
													}

													mcFileName = (string) xe1.Attribute("name");

													mcFileLocation = (string) xe1.Attribute("location");
													if (mcFileLocation != null && !mcFileLocation.Equals(""))
													{
														if (mcFileLocation.EndsWith("/"))
														{
															mcFileLocation = mcFileLocation.Substring(0, mcFileLocation.Length - 1);
														}

														if (mcFileLocation.StartsWith("/"))
														{
															mcFileLocation = mcFileLocation.Substring(1);
														}
													}

													name2 = mcFileName;
													ext2 = ".pkg";
													if (mcFileName.IndexOf('.') >= 0)
													{
														ext2 = mcFileName.Substring(mcFileName.LastIndexOf("."));
														name2 = name2.Substring(0, name2.LastIndexOf("."));
													}

													if (ext2.Equals(".pkg"))
													{
														content = xe1.FirstNode.ToString();
														if (String.IsNullOrEmpty(content.Trim()))
														{
															content = xe1.FirstNode.NextNode.ToString();
														}

														saveFile(name2 + ext2, content);
													}
													else if (ext2.Equals(".prf"))
													{
														string outFolder4 = "tpe/dynamic/msgcenter/";
														// For profiles the location is used only while no
														// rule folder is set, the reverse of the .rsf order:
														// location "L" with ruleFolder "RF" gives
														// "tpe/dynamic/msgcenter/RF/{name}.prf".
														if (!String.IsNullOrEmpty(mcFileLocation) && String.IsNullOrEmpty(ruleFolder))
														{
															outFolder4 += mcFileLocation;
														}
														else if (ruleFolder != null)
														{
															outFolder4 += ruleFolder;
														}
														else
														{
															outFolder4 += name2;
														}

														try
														{
															string outFolder42 = "<ruleset>" + mcFileName + "</ruleset>";
															string outFolder43 = "<ruleset>" + outFolder4.Replace('\\', '/') + "/" + name2 + ext2 + "</ruleset>";
															string s = fileMap[name2 + ".pkg"];
															s = s.Replace(outFolder42, outFolder43);
															outFolder42 = "parentitemname=\"" + mcFileName + "\"";
															outFolder43 = "parentitemname=\"" + outFolder4.Replace('\\', '/') + "/" + name2 + ext2 + "\"";
															s = s.Replace(outFolder42, outFolder43);
															fileMap[name2 + ".pkg"] = s;
														}
														catch
														{
														}

														saveFile(outFolder4 + "/" + name2 + ext2, content);
													}
													else if (ext2.Equals(".wrf"))
													{
														// The first content seen for a name stays in wrfMap;
														// later parts with the same name are still saved as
														// files but do not replace the map value.
														if (!wrfMap.ContainsKey(name2))
														{
															wrfMap[name2] = content;
														}

														string outFolder45 = "tpe/dynamic/msgcenter/";
														if (mcFileLocation != null && !mcFileLocation.Equals(""))
														{
															outFolder45 += mcFileLocation;
														}
														else if (ruleFolder != null)
														{
															outFolder45 += ruleFolder;
														}
														else
														{
															outFolder45 += name2;
														}

														saveFile(outFolder45 + "/" + name2 + ext2, content);
													}
													else
													{
														if (xe1.Name.LocalName.Equals("mcfile") && xe1.FirstNode != null)
														{
															if (xe1.FirstNode.NextNode != null)
															{
																content = xe1.FirstNode.NextNode.ToString();
															}
														}
														else
														{
															content = xe1.ToString();
														}

														if (!content.Equals(""))
														{
															string outFolder4 = "tpe/dynamic/msgcenter/";

															// A location starting with "tpe/data/" is used as
															// the whole folder rather than being placed under
															// msgcenter: "tpe/data/x" with "n.csv" gives
															// "tpe/data/x/n.csv".
															if (mcFileLocation != null && !mcFileLocation.Equals("") && !mcFileLocation.StartsWith("tpe/data/"))
															{
																outFolder4 += mcFileLocation;
															}
															else if (mcFileLocation != null && !mcFileLocation.Equals("") && mcFileLocation.StartsWith("tpe/data/"))
															{
																outFolder4 = mcFileLocation;
															}
															else if (ruleFolder != null)
															{
																outFolder4 += ruleFolder;
															}
															else
															{
																outFolder4 += name2;
															}

															saveFile(outFolder4 + "/" + name2 + ext2, content);
														}
													}
												}
											}

											fileName = null;
										}
										else
										{
											if (firstOrDefault.FirstNode.NextNode != null)
											{
												string prfData = firstOrDefault.FirstNode.NextNode.ToString();
												string outFolder4 = "tpe/dynamic/msgcenter/";
												if (ruleFolder != null)
												{
													outFolder4 += ruleFolder;
												}
												else
												{
													outFolder4 += fileName;
												}

												saveFile(outFolder4 + "/" + fileName + ".prf", prfData);
											}

											fileName += ".pkg";
										}
									}
									else if (ext.Equals(".ejmtr"))
									{
										// Both of these types keep the package content and only
										// change the saved suffix to ".xml".
										fileName += ".xml";
									}
									else if (ext.Equals(".ejmmcr"))
									{
										fileName += ".xml";
									}
									else if (ext.Equals(".ejminc"))
									{
										file = "";
										IEnumerable<XElement> nodeMCD = firstOrDefault.Descendants();
										// Include content is the serialised text of every
										// descendant element, joined with no separator.
										foreach (XElement node in nodeMCD)
										{
											file += node.ToString();
										}

										fileName += ".inc";
									}
									else if (ext.Equals(".ejmrsf"))
									{
										fileName += ".rsf";
									}
									else if (ext.Equals(".ejmqr"))
									{
										fileName += ".qr";
									}
									else
									{
										// Any other extension saves the package under the plain
										// entry name, with no suffix added.
										fileName = name;
									}

									if (fileName != null)
									{
										// With solPath "" and fileName "Main.pkg", the key is
										// "/Main.pkg".
										saveFile(solPath + "/" + fileName, file);
									}

									return "OK";
								}
							}

							Console.WriteLine(">base64file...");

							// Only .ejmxtr reaches this point; the element's text value is either
							// escaped CDATA, raw XSLT starting with "<xsl:", or base64 of UTF-8
							// text, in that order of checks.
							string xsresult = firstOrDefault.Value;

							if (ext == ".ejmxtr")
							{
								string outFolder1 = "tpe/dynamic/msgcenter/";
								string nFile1 = "comobjs/" + fileName + ".ejmxtr";
								if (!String.IsNullOrEmpty(xsresult))
								{
									if (xsresult.StartsWith("<![CDATA["))
									{
										xsresult = Utils.CDATADecode(xsresult);
										xsresult = Utils.UncommentCDATATag(xsresult);
									}
									else if (!xsresult.StartsWith("<xsl:"))
									{
										xsresult = Encoding.UTF8.GetString(Convert.FromBase64String(xsresult));
									}
									else
									{
										xsresult = Utils.UncommentCDATATag(xsresult);
									}

									string overlay = "";
									string wrfName = null;
									try
									{
										overlay = GetOverlayName(fileName, out wrfName);
									}
									catch
									{
									}

									string ruleFolderTemp = ruleFolder != null ? ruleFolder : "";
									if (String.IsNullOrEmpty(ruleFolderTemp) && SolutionManager != null && SolutionManager.CurrentSolutionDef != null && !String.IsNullOrEmpty(SolutionManager.CurrentSolutionDef.MainWorkflowName))
									{
										ruleFolderTemp = SolutionManager.CurrentSolutionDef.MainWorkflowName;
									}
									if (String.IsNullOrEmpty(ruleFolderTemp))
									{
										ruleFolderTemp = solutionName;
									}

									// The folder is ruleFolder, else the main workflow name, else
									// solutionName: with no rule folder, main workflow "WF", name
									// "T" and empty overlay, the key is
									// "tpe/dynamic/msgcenter/WF/xslt/T.xsl". AddXSLT registers it
									// in the overlay package before it is saved.
									fileName = outFolder1 + ruleFolderTemp + "/xslt/" + fileName + overlay + ".xsl";
									AddXSLT(fileName, wrfName);
									saveFile(fileName, xsresult);
								}
							}
						}
					}
				}

				return "OK";
			}
			catch (Exception ex)
			{
				// Any exception ends this file with null; outputs saved before the failure stay in
				// fileMap.
				Console.WriteLine(ex.Data);
				return null;
			}
		}

		/// <summary>
		/// Handles structure files with regular expressions instead of an XML parser, so content
		/// that is not well-formed XML can still be split into mcfile parts. Files of any other
		/// extension produce no output and still return "OK".
		/// </summary>
		private string extractDataStreaming(string name, string path, string solPath, Dictionary<string, string> solutionFiles)
		{
			try
			{
				if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(path))
				{
					Console.WriteLine("!Warning:filename " + name + " or path " + path + " are empty or null");
					return "";
				}

				string xsresult;
				if (!solutionFiles.TryGetValue(path.StartsWith("/brilelin") ? path : "/brilelin" + path, out xsresult))
				{
					return "";
				}

				if (path.LastIndexOf(".", StringComparison.Ordinal) < 0)
				{
					Console.WriteLine("!Warning>file " + path + " has no extension");
					return "";
				}

				string ext = path.Substring(path.LastIndexOf(".", StringComparison.Ordinal));
				if (String.IsNullOrEmpty(ext))
				{
					Console.WriteLine("!Warning>file " + path + " has no extension");
					return "";
				}

				string fileName = name;

				// The match includes the mcdata tags themselves; the mcfile search below runs
				// inside that text.
				string first = GetXMLDescendants("mcdata", xsresult).FirstOrDefault();
				if (first != null)
				{
					string result0 = first;
					if (ext.Equals(".ejmstr"))
					{
						string[] dataList = GetXMLDescendants("mcfile", result0);
						if (dataList != null)
						{
							string file = null;
							string mcFileName = null;
							string mcFileLocation = null;
							string name2 = null;
							string ext2 = null;
							foreach (string MCD in dataList)
							{
								if (MCD != null)
								{
									// The part's content is the trimmed text between its opening
									// and closing mcfile tags.
									file = GetXMLValue("mcfile", MCD);

									mcFileName = GetXMLAttributeValue("name", MCD);

									mcFileLocation = GetXMLAttributeValue("location", MCD);
									if (mcFileLocation != null && !mcFileLocation.Equals(""))
									{
										if (mcFileLocation.EndsWith("/"))
										{
											mcFileLocation = mcFileLocation.Substring(0, mcFileLocation.Length - 1);
										}

										if (mcFileLocation.StartsWith("/"))
										{
											mcFileLocation = mcFileLocation.Substring(1);
										}
									}


									name2 = mcFileName;
									ext2 = ".pkg";
									if (mcFileName.IndexOf('.') >= 0)
									{
										ext2 = mcFileName.Substring(mcFileName.LastIndexOf("."));
										name2 = name2.Substring(0, name2.LastIndexOf("."));
									}

									//##comment CDATA section before pkg file storaging in Studio
									if (ext2.Equals(".xml") && ext.Equals(".ejmstr"))
									{
										if (!String.IsNullOrEmpty(file))
										{
											file = Utils.UncommentCDATATag(file);
										}
									}

									// As in extractData, packages go to the bare "{name2}.pkg" key
									// that the .rsf rewrite below reads.
									if (ext2.Equals(".pkg"))
									{
										file = GetXMLValue("mcfile", MCD);
										saveFile(name2 + ext2, file);
									}
									else if (ext2.Equals(".rsf"))
									{
										string outFolder4 = "tpe/dynamic/msgcenter/";

										if (mcFileLocation != null && !mcFileLocation.Equals(""))
										{
											outFolder4 += mcFileLocation;
										}
										else if (ruleFolder != null)
										{
											outFolder4 += ruleFolder;
										}
										else
										{
											outFolder4 += name2;
										}

										try
										{
											string outFolder42 = "<ruleset>" + mcFileName + "</ruleset>";
											string outFolder43 = "<ruleset>" + outFolder4.Replace('\\', '/') + "/" + name2 + ext2 + "</ruleset>";
											string s = fileMap[name2 + ".pkg"];
											s = s.Replace(outFolder42, outFolder43);
											outFolder42 = "parentitemname=\"" + mcFileName + "\"";
											outFolder43 = "parentitemname=\"" + outFolder4.Replace('\\', '/') + "/" + name2 + ext2 + "\"";
											s = s.Replace(outFolder42, outFolder43);
											fileMap[name2 + ".pkg"] = s;
										}
										catch
										{
										}

										saveFile(outFolder4 + "/" + name2 + ext2, file);
									}
									else if (ext2.Equals(".xml")) //ends with xml
									{
										string outFolder4 = "tpe/dynamic/msgcenter/";

										if (mcFileLocation != null && !mcFileLocation.Equals(""))
										{
											outFolder4 += mcFileLocation;
										}
										else if (ruleFolder != null)
										{
											outFolder4 += ruleFolder;
										}
										else
										{
											outFolder4 += name2;
										}

										saveFile(outFolder4 + "/" + name2 + ext2, file);
									}
									else if (ext2.Equals(".py"))
									{
										var tempCachePath = "";
										var py_path = "";
										
										if (SolutionManager != null && SolutionManager.CurrentSolutionDef != null)
										{
											tempCachePath = $"tpe/{(SolutionManager.CurrentSolutionDef.PythonModule == "core" ? Constants.PY_CORE_RULES_PATH : Constants.PY_CUSTOM_RULES_PATH)}";
											py_path = SolutionManager.CurrentSolutionDef.PythonModule == "core" ? Constants.PY_CORE_RULES_PATH : Constants.PY_CUSTOM_RULES_PATH;
											
											if (!String.IsNullOrEmpty(SolutionManager.CurrentSolutionDef.PythonPackage))
											{
												tempCachePath += SolutionManager.CurrentSolutionDef.PythonPackage;
											}
											else
											{
												tempCachePath = tempCachePath + name2 + "/"; 
											}
										}
										else
										{
											// Without a solution manager the location becomes the
											// path, and py_path is that location with its "tpe/"
											// prefix removed, used only if the prefix is missing.
											tempCachePath = mcFileLocation;
											py_path = tempCachePath.TrimStart("tpe/");
										}
                                                        
										if(!tempCachePath.Replace("\\", "/").StartsWith("tpe/"))
										{
											tempCachePath = $@"tpe/{py_path}" + tempCachePath;
										}

										file = MCD;
										if(file.StartsWith("<mcfile") && file.EndsWith("</mcfile>")){
											file = Utils.XMLDecode(GetXMLValue("mcfile",file));
											saveFile(tempCachePath.TrimEnd('/') + "/" + name2 + ext2, file);
										}
									}
									else
									{
										// Other types take the part's inner text and are saved
										// only when it is not empty.
										if (MCD.StartsWith("<mcfile") && MCD != null)
										{
											file = GetXMLValue("mcfile", MCD);
										}

										if (!file.Equals(""))
										{
											string outFolder5 = "tpe/dynamic/msgcenter/";
											if (mcFileLocation != null && !mcFileLocation.Equals(""))
											{
												outFolder5 += mcFileLocation;
											}
											else if (ruleFolder != null)
											{
												outFolder5 += ruleFolder;
											}
											else
											{
												outFolder5 += name2;
											}

											saveFile(outFolder5 + "/" + name2 + ext2, file);
										}
									}
								}
							}

							fileName = null;
						}
					}
					else
					{
						fileName = name;
					}
				}

				return "OK";
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Data);
				return null;
			}
		}

		/// <summary>
		/// Returns each whole element matching the tag name, tags included and trimmed; "&lt;a
		/// x='1'&gt;p&lt;/a&gt;&lt;a&gt;q&lt;/a&gt;" with node "a" gives two strings. The lazy
		/// match ends at the first closing tag, so nested same-name elements are cut short, and the
		/// prefix also matches longer tag names beginning with the same text.
		/// </summary>
		private string[] GetXMLDescendants(string node, string xml)
		{
			Regex regex = new Regex("<" + node + ".*?>(.*?)<\\/" + node + ">", RegexOptions.Compiled | RegexOptions.Singleline);
			MatchCollection v = regex.Matches(xml);
			string[] np = new string[v.Count];

			for (int i = 0; i < v.Count; i++)
			{
				np[i] = v[i].Value.Trim();
			}

			return np;
		}

		/// <summary>
		/// Returns the trimmed inner text of the first match; with no match the group's Value is an
		/// empty string. "&lt;mcfile name='a'&gt; x &lt;/mcfile&gt;" gives "x".
		/// </summary>
		private string GetXMLValue(string node, string xml)
		{
			Regex regex = new Regex("<" + node + ".*?>(.*?)<\\/" + node + ">", RegexOptions.Compiled | RegexOptions.Singleline);
			Match np = regex.Match(xml);

			return np.Groups[1].Value.Trim();
		}

		/// <summary>
		/// Reads only double-quoted values after a word boundary: name="a.rsf" gives "a.rsf", while
		/// filename="b" does not match "name". With no match it returns "".
		/// </summary>
		private string GetXMLAttributeValue(string attribute, string xml)
		{
			Regex regex = new Regex("(?<=\\b" + attribute + "=\")[^\"]*", RegexOptions.Compiled);
			Match np = regex.Match(xml);

			return np.Value;
		}

		/// <summary>
		/// Asks the solution manager for the overlay and WRF names; without a manager both are
		/// empty strings.
		/// </summary>
		private string GetOverlayName(string fileName, out string wrfName)
		{
			string ovnm = "";
			if (SolutionManager != null)
			{
				ovnm = SolutionManager.GetOverlayName(fileName, out wrfName);
			}
			else
			{
				wrfName = "";
			}

			return ovnm;
		}

		/// <summary>
		/// The first value written for a path is kept and later writes are ignored; the returned
		/// string is the same constant whatever happens.
		/// </summary>
		public string saveFile(string path, string data)
		{
			if (!fileMap.ContainsKey(path))
			{
				fileMap[path] = data;
			}

			return "<info>Ok</info>";
		}
		
		/// <summary>
		/// Downloads missed files from the server.
		/// </summary>
		/// <param name="list">Files to download</param>
		/// <param name="customPath">Custom path</param>
		/// <returns>Downloaded files list</returns>
		private List<FileManager.FileInfo> DownloadMissedFilesByList(List<string> list, string customPath = "")
		{
			var filesToDownload = new List<FileManager.FileInfo>();
			var filesToSave = new List<FileManager.FileInfo>();

			// The local cache root uses backslashes; second-round files are written below it.
			var path = $"{ZenraRel.AppScopeStorage + FileCache.Instance.CacheFolder.Replace("/", "\\")}";
			
			// Form the list of things to download
			foreach (var item in list)
			{
				// The custom prefix is joined to each path and doubled slashes are collapsed: "" +
				// "/brilelin/a.xml" stays "/brilelin/a.xml".
				var fileName = customPath + item;
				filesToDownload.Add(new FileManager.FileInfo()
				{
					FileName = fileName.Replace("//", "/")
				});
			}

			var fm = new FileManager();
			var downloadedFiles = fm.ReadByList(filesToDownload, FileManager.ProcessMode.AUTO, false, false, false, false, null);
			if (downloadedFiles.Count > 0)
			{
				var filesToDownload2 = new List<FileManager.FileInfo>();
				foreach (var dfile in downloadedFiles.ToList())
				{
					// Only first-round files are returned to the caller, and they are not written
					// to disk here.
					filesToSave.Add(dfile);

					if (dfile.FileName.EndsWith(".ejmtsk"))
					{
						try
						{
							// This is a task file, so get all the task files too!
							var o = XDocument.Parse(dfile.FileData);
							// Every "file" element at any depth of a downloaded task is queued for
							// a second round; tasks found in that round are not followed further.
							IEnumerable<XElement> xd = o.Descendants("file");
							foreach (var x in xd)
							{
								filesToDownload2.Add(new FileManager.FileInfo
								{
									FileName = customPath + x.Attribute("path").Value
								});
							}
						}
						catch
						{
							// skip
						}
					}
				}

				if (filesToDownload2.Count > 0)
				{
					downloadedFiles = fm.ReadByList(filesToDownload2, FileManager.ProcessMode.AUTO, false, false, false, false, null);
					if (downloadedFiles.Count > 0) 
						foreach (var dfile in downloadedFiles)
						{
							var targetFile = path + "/" + dfile.FileName;
							// Files whose resolved path falls outside the cache root, for example
							// a name with "/../../", are skipped and not written.
							if (!IsInsideFolder(path + "/", targetFile))
							{
								continue;
							}

							// Binary data is written as bytes, anything else as text; second-round
							// files are saved only to disk and are not returned.
							if (dfile.BinaryFileData != null && Utils.IsBinary(dfile.BinaryFileData))
							{
								File.WriteAllBytes(targetFile, dfile.BinaryFileData);
							}
							else
							{
								File.WriteAllText(targetFile, dfile.FileData);
							}
						}
				}
			}

			return filesToSave;
		}

		/// <summary>
		/// Both paths are resolved with GetFullPath, and the root gets a trailing separator, so
		/// "C:\cache2\x" is not taken as inside "C:\cache". The comparison ignores case.
		/// </summary>
		private static bool IsInsideFolder(string baseFolder, string filePath)
		{
			var root = Path.GetFullPath(baseFolder);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				root += Path.DirectorySeparatorChar;
			}

			return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// For an excluded .ejmwf file entry, records the content of each .wrf mcfile part in
		/// wrfMap without exporting anything. Returns early on a missing path, a non-"file"
		/// element, another extension, content absent or not parseable, or an mcdata element with
		/// no child elements.
		/// </summary>
		private void tryToFindDataMasks(Dictionary<string, string> solutionFiles, XElement exludingNode)
		{
			var path = (string) exludingNode.Attribute("path");
			if (path == null)
			{
				return;
			}

			path = path.Substring(path.LastIndexOf("/", StringComparison.Ordinal) + 1);
			if (!exludingNode.Name.LocalName.Equals("file"))
			{
				return;
			}

			var newPath = (string) exludingNode.Attribute("path");

			if (String.IsNullOrEmpty(newPath) || newPath.LastIndexOf(".", StringComparison.Ordinal) < 0)
			{
				return;
			}

			var ext = newPath.Substring(newPath.LastIndexOf(".", StringComparison.Ordinal));

			if (!ext.Equals(".ejmwf"))
			{
				return;
			}


			XDocument data;
			string ontdoc;
			if (solutionFiles.TryGetValue(newPath.StartsWith("/brilelin") ? newPath : "/brilelin" + newPath, out ontdoc))
			{
				try
				{
					// Parsed without PreserveWhitespace, so blank text between elements is dropped
					// and FirstNode below is the content itself.
					data = XDocument.Parse(ontdoc);
				}
				catch
				{
					return;
				}
			}
			else
			{
				return;
			}
			
			if (data == null) return;
			
			var elem = data.Descendants("mcdata");
			if (elem == null)
			{
				return;
			}

			var xElement = elem.FirstOrDefault();
			if (xElement != null && !xElement.HasElements)
			{
				return;
			}

			if (xElement != null)
			{
				var dataList = xElement.Descendants("mcfile");
				if (dataList == null)
				{
					return;
				}

				string file = null;
				string mcFileName = null;
				string ext2 = null;
				foreach (XElement MCD in dataList)
				{
					if (MCD != null)
					{
						file = MCD.FirstNode.ToString();

						mcFileName = (string) MCD.Attribute("name");
						if (mcFileName == null)
						{
							Console.WriteLine("!Warning>Attribute 'name' is absent!");
							continue;
						}

						if (mcFileName.IndexOf('.') >= 0)
						{
							ext2 = mcFileName.Substring(mcFileName.LastIndexOf("."));
							mcFileName = mcFileName.Substring(0, mcFileName.LastIndexOf("."));
						}

						// As in extractData, the first content stored for a name wins.
						if (ext2 != null && ext2.Equals(".wrf") && !wrfMap.ContainsKey(mcFileName))
						{
							wrfMap[mcFileName] = file;
						}
					}
				}
			}
		}

		/// <summary>
		/// Appends one XSLTRANSFORM step. The stylesheet path is relative, "../../../" plus the
		/// rule folder or solName, and the condition uses "/{solName}/xslt/". With xsltName "T",
		/// solName "S" and no rule folder, STYLESHEET is "../../../S/xslt/T.xsl".
		/// </summary>
		private void addTemplate(StringBuilder sb, string xsltName, string solName, string _rulefolder)
		{
			string outFolder0 = "../../../";
			if (_rulefolder != null && !_rulefolder.Equals(""))
			{
				outFolder0 += _rulefolder;
			}
			else
			{
				outFolder0 += solName;
			}

			sb.Append(string.Format("<XSLTRANSFORM NAME=\"XSLT_TRANSFORM\" STYLESHEET=\"{0}\" DATA=\":IN_MESSAGE:\" RESULTVAR=\"XSLTRESULT\" CONDITION=\":param_XSLTFileName:='{1}'\">\n\t<STYLESHEETPARAM NAME=\"CD\" EXPR=\"cd\" />\n\t<STYLESHEETPARAM NAME=\"CY\" EXPR=\"cy\" />\n\t<STYLESHEETPARAM NAME=\"CYE\" EXPR=\"cye\" />\n</XSLTRANSFORM>\n", outFolder0 + "/xslt/" + xsltName + ".xsl", "/" + solName + "/xslt/" + xsltName + ".xsl"));
		}

		/// <summary>
		/// Scans every file directly in the folder (not subfolders), collects the templates into
		/// one buffer and stores it at the execute_xslt_auto.inc key. Directory.GetFiles throws if
		/// the folder does not exist.
		/// </summary>
		private void addXSLTInclude(string path)
		{
			string[] files = Directory.GetFiles(path);
			StringBuilder sb = new StringBuilder();
			foreach (string file in files)
			{
				if (File.Exists(file))
				{
					scanFile(file, sb);
				}
			}

			saveFile("tpe/dynamic/msgcenter/welrilor-2-0_cm/out/xml/execute_xslt_auto.inc", sb.ToString());
		}

		/// <summary>
		/// Reads only the first line of the file and adds one template per translator match, using
		/// the matched text as the stylesheet name and the file name as solName. The scanner is
		/// closed in the finally, and only FileNotFoundException is caught here.
		/// </summary>
		private void scanFile(string file, StringBuilder sb)
		{
			try
			{
				Scanner sc = new Scanner(file);
				Regex xslttranslatorRegex = new Regex(@"<xslttranslators[.[^>]]+name='([.[^']]+)'[.[^>]]*\\/>");
				string ovr = null;
				string solName = Path.GetFileName(file);
				try
				{
					if (sc.hasNext())
					{
						string firstLine = sc.ReadLine();
						Regex reg07q = new Regex(@"rulefolder='([.[^']]+)'");
						MatchCollection m1a = reg07q.Matches(firstLine);
						m1a = xslttranslatorRegex.Matches(firstLine);
						foreach (var itemmatch in m1a)
						{
							// ovr stays null, so addTemplate always falls back to solName for the
							// stylesheet folder.
							addTemplate(sb, itemmatch.ToString(), solName, ovr);
						}
					}
				}
				finally
				{
					sc.Close();
				}
			}
			catch (FileNotFoundException m1b)
			{
				Console.WriteLine(m1b.ToString());
				Console.Write(m1b.StackTrace);
			}
		}
	}
}
