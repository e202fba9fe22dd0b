/*
 * Shows one survey's results in two trees and can export them to CSV. The constructor loads the
 * answer lists and the per-question statistics. FillForm then builds a summary tree from the
 * statistics and a detailed tree from the answer lists. Any failure during loading is shown
 * through Cl_Common.DisplayError.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Utilities;

namespace telsaVan.View
{
	/// <summary>
	/// Interaction logic for W_SurveyResult.xaml
	/// </summary>
	public partial class W_SurveyResult
	{
		private readonly List<ClE_QuestionStat> vrcQuestionStats;
		/// <summary>
		/// One inner list per node of the detailed tree; the same structure is passed to ExportCSV.
		/// </summary>
		private readonly List<List<ClE_AnswersStat>> vrcAnswers;

		public W_SurveyResult(Int32 vrpSurveyId)
		{
			try
			{
				InitializeComponent();

				vrcAnswers = ClM_SurveyResult.GetAnswers(vrpSurveyId);
				vrcQuestionStats = ClM_SurveyResult.GenerateStatistics(vrpSurveyId);

				FillForm();
			}
			catch (Exception ce)
			{
				Cl_Common.DisplayError(ce);
			}
		}

		internal void FillForm()
		{
			foreach (var questionStat in vrcQuestionStats)
			{
				// Choice questions show each answer key with its count, while text and textarea
				// questions list the answer text itself.
				if (questionStat.Type != "text" && questionStat.Type != "textarea")
				{
					var questionHeader = new TreeViewItem();
					questionHeader.Header = String.Format("{0} ({1})", questionStat.Question, questionStat.Key);

					foreach (var answerStat in questionStat.Answers)
					{
						var answerItem = new TreeViewItem();
						answerItem.Header = String.Format("{0} {1}", answerStat.Key, answerStat.Count);

						questionHeader.Items.Add(answerItem);
					}

					trvResultsNormal.Items.Add(questionHeader);
				}
				else
				{
					var questionHeader = new TreeViewItem();
					questionHeader.Header = String.Format("{0} ({1})", questionStat.Question, questionStat.Key);

					foreach (var answerStat in questionStat.Answers)
					{
						var answerItem = new TreeViewItem();
						answerItem.Header = answerStat.Answer;

						questionHeader.Items.Add(answerItem);
					}

					trvResultsNormal.Items.Add(questionHeader);
				}
			}

			foreach (var answerList in vrcAnswers)
			{
				var listHeader = new TreeViewItem();

				foreach (var answer in answerList)
				{
					// Set on every answer, so the node shows the last answer's date, and an empty
					// list leaves the node without a header.
					listHeader.Header = answer.RealistaionDate.ToString();

					var answerItem = new TreeViewItem();
					answerItem.Header = String.Format("{0}: {1}", answer.Key, answer.Answer);

					listHeader.Items.Add(answerItem);
				}

				trvResultsDetailed.Items.Add(listHeader);
			}
		}

		private void brdSurveyResultLbl_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void btnExport_Click(Object sender, RoutedEventArgs e)
		{
			try
			{
				var diag = new SaveFileDialog();
				diag.AddExtension = true;
				diag.DefaultExt = ".csv";
				diag.Filter = "CSV(*.csv)|*.csv";

				// The Windows Forms dialog needs an IWin32Window owner, built from this WPF
				// window.
				if (diag.ShowDialog(Cl_BrowseDialog.GetIWin32Window(this)) == System.Windows.Forms.DialogResult.OK)
				{
					ClM_SurveyResult.ExportCSV(diag.FileName, vrcAnswers);

					var dlgInfo = new W_Dialog(E_DialogType.Info, "Poprawnie zapisano plik z danymi.", "Sukces");
					dlgInfo.ShowDialog();
				}
			}
			catch (Exception ce)
			{
				Cl_Common.DisplayError(ce);
			}
		}
	}
}
