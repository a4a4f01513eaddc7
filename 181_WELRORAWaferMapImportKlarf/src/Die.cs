/*
 * Keeps one die's defects and shows them as WPF elements for checking with Sigma. MarkAsTested
 * finds a defect by relative position and flags it. EvaluateAllDefects then recomputes
 * AllDefectsTested, whose setter reports the die to the static WaferMap shared by every die.
 * GetUIElementDieProperties builds a panel whose rows carry a checkbox bound to each defect's
 * TestedWithSigma and, when interactive, a Goto button that has an IDieClickHandler move there on
 * a background task. Positions are multiplied by 1,000,000 for display in µm, so they are held in
 * metres.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WaferMapImport;

namespace WELRORA.WaferMapImportKlarf
  {
  public class Die : BaseDie, IDie
    {
    /// <summary>
    /// Shared by every die and write-only from outside; while it is null, changes to
    /// AllDefectsTested are not reported to a map.
    /// </summary>
    public static WaferMapFormatKlarf WaferMap { private get; set; }

    public bool IsInSampleDieMap { get; set; }

    /// <summary>
    /// Null until the first AddDefect and kept in insertion order; the previous/next lookups and
    /// the displayed list follow that order.
    /// </summary>
    public List<Defect> Defects;

    private bool _allDefectsTested;

    public bool AllDefectsTested 
      {
      get
        {
        return _allDefectsTested;
        }

      // Acts only on a real change and tells the map before raising the notification, so setting
      // the same value again marks nothing.
      set
        {
        if (_allDefectsTested != value)
          {
          _allDefectsTested = value;
          if (WaferMap != null)
            WaferMap.MarkAsTested(this);
          OnPropertyChanged("AllDefectsTested");
          }
        }
      }

    internal void EvaluateAllDefects()
      {
      AllDefectsTested = QueryAllDefectsForTestedWithSigma();
      }

    internal void AddDefect(Defect defect)
      {
      if (Defects == null)
        Defects = new List<Defect>();
      Defects.Add(defect);
      }

    /// <summary>
    /// Flags the first defect whose relative X and Y almost equal the location, then re-evaluates
    /// the die. Throws WaferMapKlarfException when nothing matches, and also when the die has no
    /// defect list.
    /// </summary>
    internal void MarkAsTested(IDefect iDefect)
      {
      if (Defects != null)
        {
        var location = iDefect.RelativeLocation;
        foreach (var d in Defects)
          {
          if (Utils.AlmostEquals(d.XRel, location.X) &&
            Utils.AlmostEquals(d.YRel, location.Y))
            {
            d.TestedWithSigma = true;
            EvaluateAllDefects();
            return;
            }
          }
        }
      throw new WaferMapKlarfException("Defect not found");
      }

    /// <summary>
    /// Returns the preceding defect only if its class is in binCodes. A neighbour of another class
    /// yields null instead of being skipped. GetNextDefect applies the same rule going forward.
    /// </summary>
    public Defect GetPreviousDefect(IList<int> binCodes, Defect defect)
      {
      var d = Utils.GetPreviousItem(Defects, defect);
      if (d != null && binCodes.Contains(d.ClassNumber))
        return d;
      else
        return null;
      }

    public Defect GetNextDefect(IList<int> binCodes, Defect defect)
      {
      var d = Utils.GetNextItem(Defects, defect);
      if (d != null && binCodes.Contains(d.ClassNumber))
        return d;
      else
        return null;
      }



    /// <summary>
    /// Header with the die index. The defect group box, capped at 200 high and scrollable, appears
    /// only when a defect list exists.
    /// </summary>
    internal UIElement GetUIElementDieProperties(IDieClickHandler dieClickHandler, bool interactive)
      {

      var spHead = new StackPanel()
        {
        Orientation = Orientation.Horizontal,
        };
      spHead.Children.Add(new TextBlock()
        {
        Text = string.Format("Index: {0}, {1}", Index.X, Index.Y),
        });

      var spHead2 = new StackPanel()
        {
        Orientation = Orientation.Vertical
        };
      spHead2.Children.Add(spHead);

      if (Defects != null)
        {
        var gb = new GroupBox()
          {
          Header = "Defects",
          Content = new ScrollViewer()
            {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = GetListBox(dieClickHandler, interactive),
            },
          MaxHeight = 200,
          };
        spHead2.Children.Add(gb);
        }
      return spHead2;
      }

    UIElement GetListBox(IDieClickHandler dieClickHandler, bool interactive)
      {
      var lbDefects = new ListBox();
      var ff = new FontFamily("Courier New");
      foreach (var d in Defects)
        {
        var sp = new StackPanel()
          {
          Orientation = Orientation.Horizontal,
          };
        // The class number stands in when no description is set; the tooltip shows the full text
        // that the 80-wide block clips.
        var s = d.DefectDescription ?? d.ClassNumber.ToString();
        sp.Children.Add(new TextBlock()
          {
          Text = s,
          VerticalAlignment = VerticalAlignment.Center,
          Width = 80,
          ToolTip = s,
          });
        bool helper = false;
        // Absolute coordinates take precedence. Relative ones are shown only when both are
        // non-zero, so relative (0.0012, 0) gets no position, no Sigma checkbox and no Goto
        // button.
        if (d.AbsolutePositionsGiven)
          {
          helper = true;
          sp.Children.Add(WindowsPointToUIElement("Abs ", new Point(d.X, d.Y), ff));
          }
        else
        if ((d.XRel != 0) && (d.YRel != 0))
          {
          helper = true;
          sp.Children.Add(WindowsPointToUIElement("Rel ", new Point(d.XRel, d.YRel), ff));
          }
        if (helper)
          {
          if (interactive)
            {
            // The tooltip repeats the relative position for absolute defects and stays an empty
            // panel otherwise.
            var tt = new StackPanel();
            if (d.AbsolutePositionsGiven)
              {
              var t = new Point(d.XRel, d.YRel);
              tt.Children.Add(WindowsPointToUIElement("Rel     ", t, ff));
              }
            sp.ToolTip = tt;
            }
          // Clicking toggles IsChecked, which the two-way binding writes to TestedWithSigma before
          // Click is raised. The handler then recomputes AllDefectsTested, which the binding alone
          // would not update.
          var cbTestedWithSigma = new CheckBox()
            {
            Content = "Sigma",
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = "Tested with Sigma",
            };
          cbTestedWithSigma.Click += cbTestedWithSigma_Clicked;
          var binding1 = new System.Windows.Data.Binding("TestedWithSigma")
            {
            Source = d,
            Mode = System.Windows.Data.BindingMode.TwoWay,
            };
          cbTestedWithSigma.SetBinding(CheckBox.IsCheckedProperty, binding1);
          sp.Children.Add(cbTestedWithSigma);
          if (interactive)
            {
            // DataContext carries the defect and Tag carries the handler, so the shared click
            // handler reads both back from the sender.
            var bt = new Button()
              {
              Content = "Goto",
              DataContext = d,
              VerticalAlignment = VerticalAlignment.Center,
              Tag = dieClickHandler,
              };
            bt.Click += btnGotoDefectWithinDie_Click;
            sp.Children.Add(bt);
            }
          }

        lbDefects.Items.Add(sp);
        }
      return lbDefects;
      }

    /// <summary>
    /// Returns null rather than an empty list when the die has no defect list.
    /// </summary>
    public override List<Point> GetRelativeLocationsAllDefects()
      {
      if (Defects == null)
        return null;
      var ret = new List<Point>();
      foreach (var d in Defects)
        {
        ret.Add(d.RelativeLocation);
        }
      return ret;
      }

    private void cbTestedWithSigma_Clicked(object sender, RoutedEventArgs e)
      {
      Utils45.OperatorLogSend(this, "cbTestedWithSigma_Clicked");
      EvaluateAllDefects();
      }

    /// <summary>
    /// Traces the target in µm (XRel 0.0012 gives 1200.0) and gets the position from the handler on
    /// the calling thread. It then moves on a long-running task so the UI stays free; failures in
    /// the move resurface at the await and reach the catch. Without an IDieClickHandler in Tag,
    /// only the trace is written.
    /// </summary>
    private async void btnGotoDefectWithinDie_Click(object sender, RoutedEventArgs e)
      {
      Utils45.OperatorLogSend(this, "btnGotoDefectWithinDie_Click");
      try
        {
        var bt = sender as Button;
        var d = bt.DataContext as Defect;
        var s = new StringBuilder();
        s.AppendFormat("Should go to ({0:F1}, {1:F1})  [µm] (Relative to lower left corner of die)",
          1000000 * d.XRel,
          1000000 * d.YRel);
        if (d.AbsolutePositionsGiven)
          {
          s.AppendFormat(" (or ({0:F1}, {1:F1})  [µm] (Sample coordinates))", 1000000 * d.X, 1000000 * d.Y);
          }
        Trace.WriteLine(s.ToString());
        var o = bt.Tag;
        var dieClickHandler = o as IDieClickHandler;
        if (dieClickHandler != null)
          {
          var position = dieClickHandler.GetPositionOfDefectWithinDie(d);
          Utils45.LogStartBackgroundTask(this, "Move to defect within die", "btnGotoDefectWithinDie_Click");
          await Task.Factory.StartNew(() =>
            {
            Utils45.LogStartBackgroundTask("Move to position", "btnGotoDefectWithinDie_Click");
            dieClickHandler.MoveToPosition(position);
            }, System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).ConfigureAwait(false);

          }
        }
      catch (Exception ex)
        {
        Utils.HandleException(ex, false);
        }
      }

    /// <summary>
    /// Formats with the invariant culture, one decimal and 6-wide fields; title "Rel " and (0.0012,
    /// 0.00005) give " Rel (1200.0,   50.0) [µm]". Courier New keeps the rows aligned.
    /// </summary>
    static UIElement WindowsPointToUIElement(string title, Point point, FontFamily fontFamily)
      {
      return new TextBlock()
        {
        Text = string.Format(CultureInfo.InvariantCulture, " {0}({1,6:F1}, {2,6:F1}) [µm]",
          title, 1000000 * point.X, 1000000 * point.Y),
        FontFamily = fontFamily,
        VerticalAlignment = VerticalAlignment.Center
        };
      }

    /// <summary>
    /// False when there is no list or at the first untested defect; an empty list gives true.
    /// </summary>
    bool QueryAllDefectsForTestedWithSigma()
      {
      if (Defects == null)
        return false;
      foreach (var d in Defects)
        {
        if (!d.TestedWithSigma)
          return false;
        }
      return true;
      }
    }
  }
