/*
 * Exports chart data to a CSV or Excel file, choosing the format by extension. When no path is
 * given, it asks for one with a save dialog. Each writer runs on a background task while a modal
 * progress window blocks the caller. The task updates the progress and closes the window through
 * the UI dispatcher, so the writer returns only once the write has ended. A wait cursor covers the
 * export, and on success the file can be opened in its default program.
 */
using Oscilloscope.Data;
using Oscilloscope.Gui;
using Oscilloscope.Gui.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CsvHelper;
using CsvHelper.Configuration;
using ClosedXML.Excel;

namespace SelbeNex.Helpers
{
	public static class ChartReporter
	{
		private const string EXCEL_FILE_EXTENSION = ".xlsx";
		private const string CSV_FILE_EXTENSION = ".csv";
		
		public static bool ExportCharts(Window owner, string path, List<ChartData> chartData, bool openFile = true)
		{
			var result = false;
			// A path passed in keeps its own extension, so one ending in ".xlsx" goes to Excel.
			var extension = Path.GetExtension(path);

			var filter = new Dictionary<string, string>()
			{
				{ CSV_FILE_EXTENSION, "CSV" },
				{ EXCEL_FILE_EXTENSION, "Excel files" }
			};

			if (string.IsNullOrWhiteSpace(path))
			{
				var sfd = new SaveFileDialog()
				{
					Filter = string.Join("|", filter.Select(x => $"{x.Value}|*{x.Key}").ToArray()),
					AddExtension = true
				};

				var dr = sfd.ShowDialog();

				if (dr.HasValue && dr.Value)
				{
					path = sfd.FileName;
					var orgExtension = Path.GetExtension(path);
					// FilterIndex is 1-based, so picking the second entry gives index 2 and
					// selects ".xlsx". The chosen filter, not the typed name, sets the format.
					extension = filter.Keys.ElementAt(sfd.FilterIndex - 1);

					if (!extension.Equals(orgExtension, StringComparison.InvariantCultureIgnoreCase))
					{
						// A different typed extension is kept and the filter's extension is
						// appended, so "data.txt" under the CSV filter becomes "data.txt.csv".
						path = $"{path}{extension}";
					}
				}
			}

			// An empty path is left here when the dialog is cancelled, so nothing is written and
			// false is returned.
			if (string.IsNullOrWhiteSpace(path))
			{
				return result;
			}

			var cursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = Cursors.Wait;

			// Only ".xlsx", in any letter case, selects Excel. Every other extension, including
			// none, is written as CSV.
			if (EXCEL_FILE_EXTENSION.Equals(extension, StringComparison.InvariantCultureIgnoreCase))
			{
				result = ExportChartsExcel(owner, path, chartData);
			}
			else
			{
				result = ExportChartsCsv(owner, path, chartData);
			}

			Mouse.OverrideCursor = cursor;

			if (result & openFile)
			{
				using (var process = new Process
				{
					StartInfo =
							{
								FileName = path,
								UseShellExecute = true
							}
				})
					process.Start();
			}

			return result;
		}
		
		public static bool ExportChartsCsv(Window owner, string fileName, List<ChartData> chartData)
		{
			bool res = false;

			if (!string.IsNullOrWhiteSpace(fileName) && chartData != null)
			{
				var progressWindow = new ProgressWindow(owner, "Создание файла", 0, 100);

				// Values are formatted with the current culture and separated by semicolons.
				var csvConfig = new CsvConfiguration(CultureInfo.CurrentCulture)
				{
					Encoding = Encoding.UTF8,
					Delimiter = ";"
				};

				Task.Run(() => {

					try
					{
						ChartDataFile.WriteCsv(fileName, chartData, csvConfig, p => Application.Current.Dispatcher.Invoke(() => {
							progressWindow.Progress = p;
						}));

						res = true;

						Application.Current.Dispatcher.Invoke(() => {
							progressWindow.Close();
						});

					}
					catch (Exception ex)
					{
						Application.Current.Dispatcher.Invoke(() => {
							progressWindow.Close();
						});
						Message.Error(Resources.DataParserErrorMessage, ex);
					}
				});
				

				// Blocks until the task closes the window, after which res holds the outcome.
				progressWindow.ShowDialog();
			}

			return res;
		}

		public static bool ExportChartsExcel(Window owner, string fileName, List<ChartData> chartData)
		{
			bool res = false;

			if (!string.IsNullOrWhiteSpace(fileName) && chartData != null)
			{
				var progressWindow = new ProgressWindow(owner, "Создание файла", 0, 100);

				Task.Run(() => {

					try
					{
						ChartDataFile.WriteExcel(fileName, chartData, p => Application.Current.Dispatcher.Invoke(() => {
							progressWindow.Progress = p;
						}));

						res = true;

						Application.Current.Dispatcher.Invoke(() => {
							progressWindow.Close();
						});

					}
					catch (Exception ex)
					{
						Application.Current.Dispatcher.Invoke(() => {
							progressWindow.Close();
						});
						Message.Error(Resources.DataParserErrorMessage, ex);
					}
				});


				progressWindow.ShowDialog();
			}

			return res;
		}
	}
}
