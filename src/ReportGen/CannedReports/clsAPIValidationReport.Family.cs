/*
 * Builds the two per-family tables of the API validation report, failures and unexecuted tests,
 * each written into Word at the current selection by InsertFamilyTable. Both read the shared
 * _results and _map tables, order rows by SortName and join three cells with tabs, which
 * ConvertToTable splits to match the tab-joined header; the unexecuted pass also adds its row
 * count to _totalUnexecuted.
 */
using System.Linq;

using Microsoft.Office.Interop.Word;

using ReportGen.DataClasses;

namespace ReportGen.CannedReports
{
	partial class clsAPIValidationReport
	{
		// The family's failed or incomplete results, the set the summary's "Total Tests Failed" counts.
		private void DoValidationFailures( string family )
		{
			var failures = from rec in _results.Table where (rec.Family == family && (rec.Result == TestResult.Fail || rec.Result == TestResult.Incomplete)) orderby rec.SortName select rec;

			string[] rows = failures.Select( rec => rec.Suite + "\t" + FixTestName( rec.Suite, rec.Function ) + "\t" + rec.ResultText ).ToArray();
			InsertFamilyTable( "Test Module\tTest\tResult", rows );
		}

		// The family's mapped tests that no result matches, matched as ExportMissing matches them.
		private void DoValidationUnexecuted( string family )
		{
			// A mapped test counts as run when some result has its family, a SubFamily equal to
			// its Feature, a Suite equal to its Module and a Function containing its test name in
			// any case, so the map's Test1 matches the result ModThree_Test1.
			var unexecuted = from rs in _map.Table where (rs.Family == family && !_results.Table.Any( item => rs.Family == item.Family && rs.Feature == item.SubFamily && rs.Module == item.Suite && item.Function.ToLower().Contains( rs.Test.ToLower() ) )) orderby rs.SortName select rs;

			string[] rows = unexecuted.Select( rs => rs.Module + "\t" + FixTestName( rs.Module, rs.Test ) + "\t" + ( "" == rs.DependsOn ? "" : FixTestName( rs.Module, rs.DependsOn ) ) ).ToArray();
			InsertFamilyTable( "Test Module\tTest\tDepends On", rows );

			_totalUnexecuted += rows.Length;
		}

		// Replaces the selected field with a table of the header row and one row per entry.
		private void InsertFamilyTable( string header, string[] rows )
		{
			Selection curSelection = _wordapp.Selection;
			curSelection.Text = header;
			Range rTable = curSelection.Range;
			rTable.Select();

			Microsoft.Office.Interop.Word.Table wordTable = curSelection.ConvertToTable( Separator: "\t", Format: WdTableFormat.wdTableFormatSimple3, AutoFitBehavior: 0 );
			wordTable.AutoFormat( Format: 3, ApplyLastRow: true, ApplyLastColumn: true );
			curSelection.Rows.HeadingFormat = -1;

			// Each row is collapsed to the end, typed and converted right after the table, so it
			// joins that table rather than starting a new one.
			foreach (string rowText in rows)
			{
				curSelection = _wordapp.Selection;

				object collapseEnd = 0;
				curSelection.Collapse( ref collapseEnd );

				curSelection.InsertAfter( rowText );

				wordTable = curSelection.ConvertToTable( Separator: "\t", Format: WdTableFormat.wdTableFormatSimple3, AutoFitBehavior: 0 );
				wordTable.AutoFormat( Format: 3, ApplyLastRow: true, ApplyLastColumn: true );

				EchoDot(false);
			}
			// Runs once on the finished table, or on the header-only table when rows is empty.
			SetTableBorders(wordTable);
		}
	}
}
