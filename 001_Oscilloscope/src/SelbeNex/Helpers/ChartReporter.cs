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
		
		/// <summary>
		/// Returns true only when the file was written. An empty path opens a save dialog, and
		/// cancelling it returns false.
		/// </summary>
		public static bool ExportCharts(Window owner, string path, List<ChartData> chartData, bool openFile = true)
		{
			var result = false;
			// When a path is passed in, this stays empty, so the export always goes to CSV
			// whatever the path's extension.
			var extension = "";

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
					// FilterIndex is 1-based, so index 2 selects the second key, ".xlsx".
					extension = filter.Keys.ElementAt(sfd.FilterIndex - 1);

					if (extension != orgExtension)
					{
						// The chosen type's extension is appended rather than replaced. For
						// example, "data.csv" saved as Excel becomes "data.csv.xlsx".
						path = $"{path}{extension}";
					}
				}
			}

			if (string.IsNullOrWhiteSpace(path))
			{
				return result;
			}

			// The previous cursor is restored after the modal export finishes.
			var cursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = Cursors.Wait;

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
				new Process
				{
					StartInfo =
							{
								FileName = path,
								UseShellExecute = true
							}
				}.Start();
			}

			return result;
		}
		
		/// <summary>
		/// Blocks on the modal progress window. The worker closes it on both success and failure,
		/// so res is set before ShowDialog returns.
		/// </summary>
		public static bool ExportChartsCsv(Window owner, string fileName, List<ChartData> chartData)
		{
			bool res = false;

			if (!string.IsNullOrWhiteSpace(fileName) && chartData != null)
			{
				var progressWindow = new ProgressWindow(owner, "Создание файла", 0, 100);

				// Uses the current culture with a ';' delimiter, so decimal separators follow the
				// user's locale.
				var csvConfig = new CsvConfiguration(CultureInfo.CurrentCulture)
				{
					Encoding = Encoding.UTF8,
					Delimiter = ";"
				};

				Task.Run(async () => {

					try
					{
						using (var textWriter = new StreamWriter(fileName, false, csvConfig.Encoding))
						using (var writer = new CsvWriter(textWriter, csvConfig))
						{
							writer.WriteField("N");
							writer.WriteField("Time (s)");
							foreach (var item in chartData)
							{
								writer.WriteField($"{item.ChartName} ({item.Unit})");
							}
							writer.NextRecord();

							// The first series sets the row count and the time column. Every other
							// series needs at least as many points. An empty list throws here and
							// is reported through the catch.
							for (int i = 0; i < chartData[0].Points.Length; i++)
							{
								await Application.Current.Dispatcher.InvokeAsync(() => {
									// For example, i = 250 of 1000 points gives 25. The last row
									// gives 99, never 100.
									progressWindow.Progress = (int)((double)i / chartData[0].Points.Length * 100);
								});

								writer.WriteField(i + 1);
								writer.WriteField(chartData[0].Points[i].X);
								for (int j = 0; j < chartData.Count; j++)
								{
									writer.WriteField(chartData[j].Points[i].Y);
								}
								writer.NextRecord();
							}
						}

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
						// This runs on the worker thread after the progress window has been
						// closed.
						Message.Error(Resources.DataParserErrorMessage, ex);
					}
				});
				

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

				Task.Run(async () => {

					try
					{
						using (var workbook = new XLWorkbook())
						using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
						{
							// Cells are 1-based. Row 1 holds the headers and data starts at row 2.
							// Series columns start at column 3, after N and time.
							var worksheet = workbook.Worksheets.Add("Comtrade");

							worksheet.Cell(1, 1).Value = "N";
							worksheet.Cell(1, 2).Value = "Time (s)";
							for (int i = 0; i < chartData.Count; i++)
							{
								worksheet.Cell(1, i + 3).Value = $"{chartData[i].ChartName} ({chartData[i].Unit})";
							}

							for (int i = 0; i < chartData[0].Points.Length; i++)
							{
								await Application.Current.Dispatcher.InvokeAsync(() => {
									progressWindow.Progress = (int)((double)i / chartData[0].Points.Length * 100);
								});
								
								worksheet.Cell(i + 2, 1).Value = i + 1;
								worksheet.Cell(i + 2, 2).Value = chartData[0].Points[i].X;
								for (int j = 0; j < chartData.Count; j++)
								{
									worksheet.Cell(i + 2, j + 3).Value = chartData[j].Points[i].Y;
								}
							}

							// The whole workbook is built in memory and written only here. A
							// failure earlier leaves the file created but empty.
							workbook.SaveAs(stream);
						}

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
