/*
 * Event handlers for the objective editors of an appraisal page. Each one reads the objective id
 * from the sender's ClassId and climbs from the sender to the StackLayout that holds the editor
 * rows. It re-reads every sibling field of the same group from those rows and writes the values
 * onto an AppraisalObjectives record. It takes that record from l_UpdatedAppraisalObjectives if
 * one matches, otherwise from l_AppraisalObjectives, and passes it to
 * AddToUpdateAppraisalObjectivesList.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Newtonsoft.Json;
using System;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell {
  public partial class AppraisalsContent : MenuContainerPage {
    /// <summary>
    /// Raised by any of the four action editors; all four values are re-read, so whichever editor
    /// changed, the record ends up matching what the screen shows.
    /// </summary>
    void ObjectiveActionChanged(object sender, EventArgs e) {
      var l_TextBox       = (EditorAutoHeight) sender;
      // The id is everything after the first underscore: for ClassId "ActionsPast_42", IndexOf
      // gives 11 and Substring(12) gives "42". Without an underscore IndexOf returns -1, so the
      // whole ClassId is used.
      var l_ObjectiveId   = l_TextBox.ClassId.Substring(l_TextBox.ClassId.IndexOf("_") + 1);
      var l_PastActions   = "";
      var l_FutureAction  = "";
      var s_Measure       = "";
      var s_Support       = "";
      AppraisalObjectives s_AppraisalObjective;

      // Relies on each editor sitting directly in a Grid whose parent is the StackLayout holding
      // every row of this objective.
      var s_StackLayout = (StackLayout) ((Grid) l_TextBox.Parent).Parent;
      // Children are kept only when their runtime type name ends in "Grid". The row Grid carries
      // the same ClassId as the editor inside it. If no row matches, l_PastActions stays an empty
      // string.
      foreach (var s_Grid in s_StackLayout.Children.Where(w => w.GetType().ToString().EndsWith("Grid"))) {
        if (s_Grid.ClassId == "ActionsPast_" + l_ObjectiveId) {
          // Single requires exactly one child with that ClassId in the row Grid and throws on zero
          // or several.
          l_PastActions = ((Bravatec.Xamarin.Forms.EditorAutoHeight) ((Grid) s_Grid).Children.Single(s => s.ClassId == "ActionsPast_" + l_ObjectiveId)).Text;
          break;
        }
      }

      foreach (var s_Grid in s_StackLayout.Children.Where(w => w.GetType().ToString().EndsWith("Grid"))) {
        if (s_Grid.ClassId == "ActionsFuture_" + l_ObjectiveId) {
          l_FutureAction = ((Bravatec.Xamarin.Forms.EditorAutoHeight) ((Grid) s_Grid).Children.Single(s => s.ClassId == "ActionsFuture_" + l_ObjectiveId)).Text;
          break;
        }
      }

      foreach (var s_Grid in s_StackLayout.Children.Where(w => w.GetType().ToString().EndsWith("Grid"))) {
        if (s_Grid.ClassId == "Measures_" + l_ObjectiveId) {
          s_Measure = ((Bravatec.Xamarin.Forms.EditorAutoHeight) ((Grid) s_Grid).Children.Single(s => s.ClassId == "Measures_" + l_ObjectiveId)).Text;
          break;
        }
      }

      foreach (var s_Grid in s_StackLayout.Children.Where(w => w.GetType().ToString().EndsWith("Grid"))) {
        if (s_Grid.ClassId == "Support_" + l_ObjectiveId) {
          s_Support = ((Bravatec.Xamarin.Forms.EditorAutoHeight) ((Grid) s_Grid).Children.Single(s => s.ClassId == "Support_" + l_ObjectiveId)).Text;
          break;
        }
      }

      // Lookup order: an entry already in the updated list wins over the loaded list, so repeated
      // edits keep changing the same instance. Either list is used only when exactly one
      // objective's id, as a string, equals the parsed id.
      s_AppraisalObjective = null;
      if (l_UpdatedAppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == l_ObjectiveId) == 1) {
        s_AppraisalObjective = l_UpdatedAppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == l_ObjectiveId);
      } else if (l_AppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == l_ObjectiveId) == 1) {
        s_AppraisalObjective = l_AppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == l_ObjectiveId);
      }

      // All four text fields are overwritten together, so a row missing from the layout clears its
      // field to an empty string.
      s_AppraisalObjective.ActionsFuture   = l_FutureAction;
      s_AppraisalObjective.ActionsPast     = l_PastActions;
      s_AppraisalObjective.Measure         = s_Measure;
      s_AppraisalObjective.SupportRequired = s_Support;
      AddToUpdateAppraisalObjectivesList(s_AppraisalObjective);
    }

    /// <summary>
    /// Same pattern as ObjectiveActionChanged, but for the employee and manager comment editors,
    /// which are re-read as a pair.
    /// </summary>
    void ObjectiveActionCommentsChanged(object sender, EventArgs e) {
      var l_TextBox     = (EditorAutoHeight) sender;
      var l_ObjectiveId = l_TextBox.ClassId.Substring(l_TextBox.ClassId.IndexOf("_") + 1);
      var s_EmpComments = "";
      var s_ManComments = "";
      AppraisalObjectives s_AppraisalObjective;

      var s_StackLayout = (StackLayout) ((Grid) l_TextBox.Parent).Parent;
      // The rows are looked up by the "ObjEmpComments_" and "ObjManComments_" prefixes followed by
      // the id taken from the sender.
      foreach (var s_Grid in s_StackLayout.Children.Where(w => w.GetType().ToString().EndsWith("Grid"))) {
        if (s_Grid.ClassId == "ObjEmpComments_" + l_ObjectiveId) {
          s_EmpComments = ((Bravatec.Xamarin.Forms.EditorAutoHeight) ((Grid) s_Grid).Children.Single(s => s.ClassId == "ObjEmpComments_" + l_ObjectiveId)).Text;
          break;
        }
      }

      foreach (var s_Grid in s_StackLayout.Children.Where(w => w.GetType().ToString().EndsWith("Grid"))) {
        if (s_Grid.ClassId == "ObjManComments_" + l_ObjectiveId) {
          s_ManComments = ((Bravatec.Xamarin.Forms.EditorAutoHeight) ((Grid) s_Grid).Children.Single(s => s.ClassId == "ObjManComments_" + l_ObjectiveId)).Text;
          break;
        }
      }

      s_AppraisalObjective = null;
      if (l_UpdatedAppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == l_ObjectiveId) == 1) {
        s_AppraisalObjective = l_UpdatedAppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == l_ObjectiveId);
      } else if (l_AppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == l_ObjectiveId) == 1) {
        s_AppraisalObjective = l_AppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == l_ObjectiveId);
      }

      // Both comment fields are written even if only one editor raised the event.
      s_AppraisalObjective.EmployeeComments = s_EmpComments;
      s_AppraisalObjective.ManagerComments   = s_ManComments;
      AddToUpdateAppraisalObjectivesList(s_AppraisalObjective);
    }

    /// <summary>
    /// Raised by any of the three date pickers. A date whose row is not found is stored as null,
    /// not left unchanged.
    /// </summary>
    void ObjectiveDateChanged(object sender, EventArgs e) {
      var l_DatePicker      = (Bravatec.Xamarin.Forms.DatePickerExtended) sender;
      var l_ObjectiveId     = l_DatePicker.ClassId.Substring(l_DatePicker.ClassId.IndexOf("_") + 1);
      DateTime? s_Complete  = null;
      DateTime? s_Target    = null;
      DateTime? s_Actual    = null;
      AppraisalObjectives s_AppraisalObjective;

      var s_StackLayout = (StackLayout)((Grid)l_DatePicker.Parent).Parent;
      foreach (var s_Grid in s_StackLayout.Children.Where(w => w.GetType().ToString().EndsWith("Grid"))) {
        if (s_Grid.ClassId == "CompletionDate_" + l_ObjectiveId) {
          // The picker's Date is formatted to a string and parsed back with DateTime.Parse,
          // producing a DateTime with the same date and time parts, assigned to the nullable
          // local.
          var d_Date = ((Bravatec.Xamarin.Forms.DatePickerExtended) ((Grid) s_Grid).Children.Single(s => s.ClassId == "CompletionDate_" + l_ObjectiveId)).Date.ToString("yyyy-MM-dd HH:mm:ss.fff");
          s_Complete = DateTime.Parse(d_Date);
          break;
        }
      }

      foreach (var s_Grid in s_StackLayout.Children.Where(w => w.GetType().ToString().EndsWith("Grid"))) {
        if (s_Grid.ClassId == "TargetCompletionDate_" + l_ObjectiveId) {
          var d_Date = ((Bravatec.Xamarin.Forms.DatePickerExtended) ((Grid) s_Grid).Children.Single(s => s.ClassId == "TargetCompletionDate_" + l_ObjectiveId)).Date.ToString("yyyy-MM-dd HH:mm:ss.fff");
          s_Target = DateTime.Parse(d_Date);
          break;
        }
      }

      foreach (var s_Grid in s_StackLayout.Children.Where(w => w.GetType().ToString().EndsWith("Grid"))) {
        if (s_Grid.ClassId == "ActualCompletionDate_" + l_ObjectiveId) {
          var d_Date = ((Bravatec.Xamarin.Forms.DatePickerExtended) ((Grid) s_Grid).Children.Single(s => s.ClassId == "ActualCompletionDate_" + l_ObjectiveId)).Date.ToString("yyyy-MM-dd HH:mm:ss.fff");
          s_Actual = DateTime.Parse(d_Date);
          break;
        }
      }

      s_AppraisalObjective = null;
      if (l_UpdatedAppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == l_ObjectiveId) == 1) {
        s_AppraisalObjective = l_UpdatedAppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == l_ObjectiveId);
      } else if (l_AppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == l_ObjectiveId) == 1) {
        s_AppraisalObjective = l_AppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == l_ObjectiveId);
      }

      // All three dates are assigned on every call, so the record always holds the current picker
      // values.
      s_AppraisalObjective.CompleteDate            = s_Complete;
      s_AppraisalObjective.TargetCompletionDate    = s_Target;
      s_AppraisalObjective.ActualCompletionDate    = s_Actual;
      AddToUpdateAppraisalObjectivesList(s_AppraisalObjective);
    }

    /// <summary>
    /// Unlike the other handlers, no sibling rows are searched; the switch alone sets the status.
    /// </summary>
    void ObjectiveToggleChanged(object sender, EventArgs e) {
      var l_Toggle      = (Switch) sender;
      var l_ObjectiveId = l_Toggle.ClassId.Substring(l_Toggle.ClassId.IndexOf("_") + 1);
      var s_Status      = "";
      AppraisalObjectives s_AppraisalObjective = null;
      // Uses the same updated-list-first lookup as the other handlers, so a record already edited
      // through another handler is reused.
      if (l_UpdatedAppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == l_ObjectiveId) == 1) {
        s_AppraisalObjective = l_UpdatedAppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == l_ObjectiveId);
      } else if (l_AppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == l_ObjectiveId) == 1) {
        s_AppraisalObjective = l_AppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == l_ObjectiveId);
      }

      // The switch state is stored as the strings "Yes" and "No", not as a bool.
      if (l_Toggle.IsToggled) {
        s_Status = "Yes";
      } else {
        s_Status = "No";
      }

      // Only Status is changed on the record before it is handed to
      // AddToUpdateAppraisalObjectivesList.
      s_AppraisalObjective.Status = s_Status;
      AddToUpdateAppraisalObjectivesList(s_AppraisalObjective);
    }
  }
}
