/*
 * Holds an ordered list of automation entries and keeps side lists of its top-level fiducial,
 * matrix and pattern entries in step with that list, raising CollectionChanged when entries are
 * added, removed or cleared. Fiducial and test-image-processing positions are stored in
 * dictionaries. Each key is the current matrix cell postfix followed by a name or list index, so
 * every cell keeps its own results. ExecuteImageProcessing runs the fiducials first and then loads
 * and runs the test image processing entries, while several lookups are passed up the Parent
 * chain. GetVisualisation lets each child draw itself and wraps the points reached in a
 * translucent green rectangle.
 */
namespace AutomationModel
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Diagnostics;
  using System.Linq;
  using System.Windows;
  using System.Windows.Media;
  using System.Windows.Shapes;
  using System.Xml.Serialization;
  using WELRORA.CondorSigma;

  /// <summary>
  /// AutomationEntries and PatternEntries are serialized; the XmlIgnore lists are rebuilt from
  /// AutomationEntries by LoadContainerLists.
  /// </summary>
  [Serializable]
  public abstract class AutomationEntryContainer : AutomationEntry, IAmContainer
  {
    /// <summary>
    /// Defines a rectangle
    /// </summary>
    protected class Rect{
      /// <summary>
      /// The x-coordinate of the left edge of the rectangle.
      /// </summary>
      public double X1;
      /// <summary>
      /// The x-coordinate of the right edge of the rectangle.
      /// </summary>
      public double X2;
      /// <summary>
      /// The y-coordinate of the top edge of the rectangle.
      /// </summary>
      public double Y1;
      /// <summary>
      /// The y-coordinate of the bottom edge of the rectangle.
      /// </summary>
      public double Y2;

      /// <summary>
      /// Initializes a new instance of the <see cref="Rect"/> class.
      /// </summary>
      /// <param name="x1">The x coordinate of the left edge</param>
      /// <param name="x2">The x coordinate of the right edge</param>
      /// <param name="y1">The y coordinate of the top edge</param>
      /// <param name="y2">The y coordinate of the bottom edge</param>
      public Rect(double x1, double x2, double y1, double y2){
        // The constructor takes both x edges and then both y edges, not x,y pairs.
        X1 = x1;
        X2 = x2;
        Y1 = y1;
        Y2 = y2;
      }
    }

    /// <summary>
    /// The rectangle enclosing the visualisation of this container
    /// </summary>
    protected Rect EnclosingRect;

    /// <summary>
    /// Gets or sets the pattern list of automation entries
    /// </summary>
    public List<PatternEntry> PatternEntries { get; set; }

    /// <summary>
    /// Gets or sets the list of automation entries
    /// </summary>
    public List<AutomationEntry> AutomationEntries { get; set; }

    /// <summary>
    /// The set fiducial entries
    /// </summary>
    [XmlIgnore]
    public List<SetFiducialEntry> FiducialEntries { get; set; }

    /// <summary>
    /// The set matrix entries
    /// </summary>
    [XmlIgnore]    
    public List<MatrixEntry> MatrixEntries { get; set; }
    
    /// <summary>
    /// The test with image processing positions
    /// </summary>
    [XmlIgnore]    
    public virtual Dictionary<string, TestImageProcessingPosition> TestImageProcessingPositions { get; set; }

    /// <summary>
    /// The dictionary containing the fiducial positions required for run's using 'SetFiducial' matrix entries
    /// </summary>
    [XmlIgnore]    
    public virtual Dictionary<string, FiducialPosition> FiducialPositions
    {
      get
      {
        return _fiducialPositions;
      }

      set
      {
        // A null assignment is ignored, so this getter never returns null and the earlier
        // dictionary is kept.
        if (value != null)
        {
          _fiducialPositions = value;
        }
      }
    }

    private Dictionary<string, FiducialPosition> _fiducialPositions = new Dictionary<string, FiducialPosition>();

    [XmlIgnore]
    public override Brush ContainerBackGround
    {
      get
      {
        // A container has no background of its own: it shows its parent's, and a container with no
        // parent is transparent.
        if (Parent != null)
        {
          return Parent.ContainerBackGround;
        }
        return Brushes.Transparent;
      }
    }

    [XmlIgnore]
    private Position _startPosition = new Position();

    public AutomationEntryContainer()
    {
      AutomationEntries = new List<AutomationEntry>();
      PatternEntries = new List<PatternEntry>();
      FiducialEntries = new List<SetFiducialEntry>();
      MatrixEntries = new List<MatrixEntry>();
    }    
    
    public virtual Position GetStartPosition()
    {
      return _startPosition;
    }

    public virtual void SetStartPosition(Position position)
    {
      _startPosition = position;
    }

    /// <summary>
    /// Creates a dictionary of all sample definitions which can be chosen from
    /// </summary>
    /// <returns>See summary</returns>
    public virtual Dictionary<int, string> GetChoices()
    {
      // This needs a non-null Parent, because the call goes straight up the chain.
      return Parent.GetChoices();
    }

    public virtual int GetNrOfRepeats()
    {
      // A plain container runs its entries once; subclasses can return another count.
      return 1;
    }

    /// <summary>
    /// Loads the test with image processing if not already loaded
    /// </summary>
    public virtual void LoadTestImageProcessing()
    {
      // The dictionary is created only on first use, so positions stored earlier for other cells
      // are kept.
      if (TestImageProcessingPositions == null)
      {
        PrepareImageProcessing();
      }

      IEnumerable<TestImageProcessingEntry> tests = this.AutomationEntries.OfType<TestImageProcessingEntry>();
      if (tests != null && tests.Count() > 0)
      {
        foreach (var test in tests)
        {
          // The key is the entry's index in AutomationEntries, prefixed with the cell postfix by
          // AddTestImageProcessingPosition. For example, with postfix P the entry at index 3 is
          // stored as P3, and loading again overwrites that key instead of adding a second one.
          this.AddTestImageProcessingPosition(string.Format("{0}", AutomationEntries.IndexOf(test)), new TestImageProcessingPosition()
          {
            TestWithImageProcessing = test
          });                    
        }
      }
    }

    public virtual string GetCurrentCellPostfix()
    {
      // Every position key below starts with this value, so a lookup only finds values that were
      // stored while the same postfix was current.
      string matrixPostfix = FindMatrixPostFix();
      return string.Format("{0}", matrixPostfix);
    }

    /// <summary>
    /// Resets the image processing configuration
    /// </summary>
    public virtual void PrepareImageProcessing()
    {
      // This discards the stored test positions for every cell postfix, not just the current one.
      this.TestImageProcessingPositions = new Dictionary<string, TestImageProcessingPosition>();
    }

    /// <summary>
    /// Executes the image processing for this container
    /// Also executes image processings for all underlying containers
    /// </summary>
    public virtual void ExecuteImageProcessing(bool safeZheight, bool onlyMatrices, bool includetestimageprocessing = true)
    {
      // With onlyMatrices set, neither the fiducials nor the test image processing run.
      if (onlyMatrices)
      {
        return;  // Fiducials and test image processing don't have to executed here 
      }

      var settings = GetActiveRunSettings();
      ITester tester = GetTester();

      if (this.FiducialEntries?.Count > 0 && !onlyMatrices)
      {
        SetRunAutomationMessage(string.Format("Executing fiducials at start of container {0}.", this));
        settings.CleanupImageProcessWindow();
        foreach (var fiducial in this.FiducialEntries)
        {
          // Cancellation is checked before each fiducial, so one that has already started
          // completes. The loop stops, but the test image processing block below is still reached.
          if (settings.Cancellation.IsCancellationRequested)
          {
            break;
          }
          SetRunAutomationMessage(string.Format("Executing fiducial: {0} at start.", fiducial.Name));
          fiducial.ExecFiducial(safeZheight);
          SetRunAutomationMessage(string.Format("Performed executing fiducial: {0} at start.", fiducial.Name));
        }
        SetRunAutomationMessage(string.Format("Performed executing fiducials at start of container {0}.", this));
      }

      if (includetestimageprocessing && !onlyMatrices)
      {
        // Loading registers the positions under the current postfix, so the lookup below, which
        // uses the same postfix, finds them.
        this.LoadTestImageProcessing();
        if (this.TestImageProcessingPositions?.Count > 0)
        {
          settings.CleanupFiducialMonitorWindow();                    
          SetRunAutomationMessage(string.Format("Executing test image processing at start of container {0}.", this));

          settings.ShowImageProcessingMonitor(tester, null);
          var testImageProcessingEntries = this.AutomationEntries.OfType<TestImageProcessingEntry>();
          foreach (var tip in testImageProcessingEntries)
          {
            // The key is rebuilt from the postfix and the index exactly as LoadTestImageProcessing
            // stored it; an entry with no stored position is skipped.
            var position = GetTestImageProcessingPosition(this.AutomationEntries.IndexOf(tip).ToString());
            if (position != null)
            {              
              // This replaces the key-only message that AddTestImageProcessingPosition wrote.
              position.ImageProcessingMessage = string.Format("TIP index: {0}{1}", GetCurrentCellPostfix(), this.AutomationEntries.IndexOf(tip).ToString());
              position.TestWithImageProcessing.ExecImageDetect();
            }
          }
          SetRunAutomationMessage(string.Format("Performed executing test image processing at start of container {0}.", this));
        }
      }
    }

    public override AutomationEntryContainer GetPattern(string name)
    {
      // The match is exact and case-sensitive, the first match wins, and null is returned when no
      // pattern matches.
      return this.PatternEntries.FirstOrDefault(p => p.Name.Equals(name));
    }

    public override MatrixEntry GetMatrix(string name)
    {
      return MatrixEntries.FirstOrDefault(m => m.Name.Equals(name));
    }

    public override SetFiducialEntry GetFiducial(string name)
    {
      return FiducialEntries.FirstOrDefault(f => f.Name.Equals(name));
    }

    public override void AddFiducialPosition(string name, FiducialPosition fidpos)
    {
      // Storing the same name again within the same cell replaces the earlier position.
      string key = string.Format("{0}{1}", GetCurrentCellPostfix(), name);
      if (FiducialPositions.ContainsKey(key))
      {
        FiducialPositions[key] = fidpos;
        return;
      }      
      FiducialPositions.Add(key, fidpos);
    }

    public override void AddTestImageProcessingPosition(string index, TestImageProcessingPosition tip)
    {
      string key = string.Format("{0}{1}", GetCurrentCellPostfix(), index);
      // The message is set to the full key before the position is stored.
      tip.ImageProcessingMessage = key;
      if (TestImageProcessingPositions.ContainsKey(key))
      {
        TestImageProcessingPositions[key] = tip;
        return;
      }      
      TestImageProcessingPositions.Add(key, tip);
    }

    public override FiducialPosition GetFiducialPosition(string name)
    {
      // A null name or dictionary gives null instead of an exception.
      if (name == null || FiducialPositions == null)
      {
        return null;
      }

      string key = string.Format("{0}{1}", GetCurrentCellPostfix(), name);
      if (FiducialPositions.ContainsKey(key))
      {
        return FiducialPositions[key];
      }
      return null;
    }

    public override TestImageProcessingPosition GetTestImageProcessingPosition(string index)
    {
      if (index == null)
      {
        return null;
      }

      // The dictionary is created lazily, so a lookup made before any load returns null rather
      // than failing.
      if (TestImageProcessingPositions == null)
      {
        this.TestImageProcessingPositions = new Dictionary<string, TestImageProcessingPosition>();
      }

      string key = string.Format("{0}{1}", GetCurrentCellPostfix(), index);
      if (TestImageProcessingPositions.ContainsKey(key))
      {
        return TestImageProcessingPositions[key];
      }
      return null;
    }

    public override void SetParent(AutomationEntryContainer parent)
    {
      Parent = parent;
    }

    public override List<T> GetEntriesOfType<T>()
    {
      // The base result is extended with each child's own recursive result. Distinct keeps the
      // first occurrence of any entry that is reached twice.
      List<T> list = base.GetEntriesOfType<T>();
      foreach (AutomationEntry entry in AutomationEntries)
      {
        List<T> listNew = entry.GetEntriesOfType<T>();
        if (listNew != null)
        {
          list.AddRange(listNew);
        }
      }
      return list.Distinct().ToList();
    }

    public override int CountEntries()
    {
      // Only the children are counted, not the container itself, so an empty container gives 0.
      return AutomationEntries.Sum(e => e.CountEntries());
    }

    internal virtual void ToolPosition(bool enforce = false)
    {
      Parent.ToolPosition(enforce);
    }

    internal virtual SampleDefinition GetSampleDefinition(int? definitionNr)
    {
      return Parent.GetSampleDefinition(definitionNr);
    }

    internal void ConvertLegacyEntries()
    {
      // Obsolete entries are replaced in place by index, so the order is kept; the converted
      // results are not checked again.
      for (int i = 0; i < AutomationEntries.Count; i++)
      {
        IObsoletedAutomationEntry replaceable = AutomationEntries[i] as IObsoletedAutomationEntry;
        if (replaceable != null)
        {
          AutomationEntries[i] = replaceable.Convert();
        }
      }
    }

    public void ResetMatrixLocations()
    {
      if (AutomationEntries != null && AutomationEntries.Count > 0)
      {
        // Only direct children are reset; matrices nested deeper keep their state.
        foreach (MatrixElementEntry element in AutomationEntries.OfType<MatrixElementEntry>())
        {
          element.ResetLocations();
        }
        foreach (MatrixEntry element in AutomationEntries.OfType<MatrixEntry>())
        {
          element.SetCurrentActiveCell(0, 0);
        }
      }
    }

    public void LoadContainerLists()
    {
      // The side lists are replaced, so any matrix or fiducial added only to the side lists and
      // not present in AutomationEntries is dropped.
      MatrixEntries = new List<MatrixEntry>(AutomationEntries.OfType<MatrixEntry>()); // We only load these top level
      FiducialEntries = new List<SetFiducialEntry>(AutomationEntries.OfType<SetFiducialEntry>()); // We only load these top level
      foreach (var pattern in PatternEntries)
      {
        pattern.UpdateParents();
        pattern.SetParent(this); // trigger a property changed
        // A null name becomes empty, so later p.Name.Equals calls in GetPattern and
        // AddPatternEntry have a non-null receiver.
        if (pattern.Name == null)
        {
          pattern.Name = string.Empty;
        }
      }

      // This recurses into containers reached through references, so their side lists are rebuilt
      // as well.
      foreach (var containerRef in AutomationEntries.OfType<IAmContainerReference>())
      {
        containerRef.LoadContainerLists();
      }
    }

    public List<AutomationEntry> GetAutomationEntries()
    {
      return this.AutomationEntries;
    }

    public void AddSetFiducialEntry(SetFiducialEntry entry)
    {
      // Unlike the matrix and pattern adds, there is no duplicate-name check here.
      this.FiducialEntries.Add(entry);
      AddNameToKnownNames(entry.Name);
    }

    public void DeleteSetFiducialEntry(SetFiducialEntry entry)
    {
      // Every fiducial sharing the name is removed, not only this instance.
      this.FiducialEntries.RemoveAll(f => f.Name == entry.Name);
      RemoveNameFromKnownNames(entry.Name);
    }

    public void DeleteSetMatrixEntry(MatrixEntry entry)
    {
      // Named matrices are removed by name; an unnamed one is removed only by reference.
      this.MatrixEntries.RemoveAll(m => entry.Name != null ? entry.Name.Equals(m.Name) : m == entry);
      RemoveNameFromKnownNames(entry.Name);
    }

    public void AddSetMatrixEntry(MatrixEntry entry)
    {
      // Only a non-empty existing name blocks the add. For example, two entries with null names
      // are both added, while a second entry named M is ignored.
      if (!this.MatrixEntries.Any(m => !string.IsNullOrEmpty(m.Name) && m.Name.Equals(entry.Name)))
      {
        this.MatrixEntries.Add(entry);
        AddNameToKnownNames(entry.Name);
      }
    }

    public void AddPatternEntry(PatternEntry entry)
    {
      // A pattern whose name is already present is ignored entirely, including setting its parent.
      if (!this.PatternEntries.Any(p => p.Name.Equals(entry.Name)))
      {
        entry.SetParent(this);
        this.PatternEntries.Add(entry);
        AddNameToKnownNames(entry.Name);
      }
    }

    public void DeletePatternEntryIfNeeded(PatternReference entry)
    {
      // we only need to delete the pattern if there are no more entries left referring it.
      if (!this.GetEntriesOfType<PatternReference>().Any(e => e.Name == entry.Name))
      {
        // GetEntriesOfType searches nested entries too, and RemoveAutomationEntry removes the
        // reference from the list before calling this, so the removed reference itself is not
        // counted.
        this.PatternEntries.RemoveAll(p => p.Name == entry.Name);
        RemoveNameFromKnownNames(entry.Name);
      }
    }

    public void Clear()
    {
      // The names are released while the side lists still hold the entries, and the lists are
      // cleared only afterwards.
      this.AutomationEntries.Clear();

      foreach (var fiducial in this.FiducialEntries)
      {
        RemoveNameFromKnownNames(fiducial.Name);
      }
      foreach (var matrix in this.MatrixEntries)
      {
        RemoveNameFromKnownNames(matrix.Name);
      }
      foreach (var pattern in this.PatternEntries)
      {
        RemoveNameFromKnownNames(pattern.Name);
      }
      this.FiducialEntries.Clear();
      this.MatrixEntries.Clear();
      this.PatternEntries.Clear();

      // A single Reset tells listeners to reload the whole list rather than handle individual
      // items.
      var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);

      // forward the event
      CollectionChanged?.Invoke(this, args);
    }

    /// <summary>
    /// Sets this as parent for the first level entries
    /// </summary>
    public void UpdateParents()
    {
      foreach (var entry in this.AutomationEntries)
      {
        // Only direct children get this container as parent, but containers behind references are
        // updated recursively.
        entry.SetParent(this);
        IAmContainerReference containerReference = entry as IAmContainerReference;
        if (containerReference != null)
        {
          var container = containerReference.GetContainer();
          if (container != null)
          {
            container.SetParent(this);
            container.UpdateParents();
          }
        }
      }
    }

    public void AddAutomationEntry(AutomationEntry entry, AutomationEntry nextTo = null, bool after = false)
    {
      // The parent is set before the type dispatch below, which calls methods on the entry itself.
      entry.SetParent(this);
      Trace.WriteLine("add automation entry" + entry.GetType());
      // Registration in a side list can be skipped for a duplicate name, yet the entry is still
      // added to AutomationEntries below.
      if (entry is SetFiducialEntry)
      {
        AddSetFiducialEntry(entry as SetFiducialEntry);
      }
      else if (entry is MatrixEntry)
      {
        AddSetMatrixEntry(entry as MatrixEntry);
      }
      else if (entry is PatternEntry)
      {
        AddPatternEntry(entry as PatternEntry);
      }
      else if (entry is PatternReference)
      {
        var pattern = entry.GetPattern((entry as PatternReference)?.Name);
        Trace.WriteLine("Pattern reference added");
        if (pattern != null)
        {
          pattern.SetParent(this);
        }
      }

      if (nextTo == null)
      {
        this.AutomationEntries.Add(entry);
      }
      else
      {
        // nextTo must be in the list. For example, if nextTo is at index 2, after inserts at 3 and
        // before inserts at 2. If nextTo is absent, IndexOf gives -1, so after inserts at the
        // front and before throws.
        int index = this.AutomationEntries.IndexOf(nextTo);
        int location = after ? index + 1 : index;
        this.AutomationEntries.Insert(location, entry);
      }

      var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, entry);

      // forward the event
      CollectionChanged?.Invoke(this, args);
    }

    public void RemoveAutomationEntry(int index)
    {
      // An index outside the list is ignored without any event being raised.
      if (index >= 0 && index < this.AutomationEntries.Count)
      {
        var entry = this.AutomationEntries[index];
        this.AutomationEntries.RemoveAt(index);
        // The event is raised before the side lists are updated, so handlers still see the entry
        // in them.
        var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, entry);

        // forward the event
        CollectionChanged?.Invoke(this, args);

        // remove the item from the lists as well
        if (entry is MatrixEntry)
        {
          DeleteSetMatrixEntry(entry as MatrixEntry);
        }
        else if (entry is SetFiducialEntry)
        {
          DeleteSetFiducialEntry(entry as SetFiducialEntry);
        }
        else if (entry is PatternReference)
        {
          // The reference is already out of AutomationEntries at this point, so only other
          // references keep the pattern alive.
          DeletePatternEntryIfNeeded(entry as PatternReference);
        }
      }
    }

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public IEnumerator GetEnumerator()
    {
      // Enumeration walks the top-level entries only, not the side lists.
      return AutomationEntries.GetEnumerator();
    }

    /// <summary>
    /// Gets the visual representation of this container and its children.
    /// </summary>
    /// <param name="position">the current position (to be updated)</param>
    /// <param name="parentPosition">the parent position used as starting point for this container</param>
    /// <returns>The on screen visualisation</returns>
    internal override List<FrameworkElement> GetVisualisation(ref Position position, Position parentPosition)
    {
      // Every child gets this snapshot as its parent position, while each child advances position
      // through ref.
      Position locPosition = new Position(position);
      List<FrameworkElement> FrameworkElements = new List<FrameworkElement>();
      // NaN marks edges that are not set yet, so the first point sets all four.
      this.EnclosingRect = new Rect(double.NaN, double.NaN, double.NaN, double.NaN);

      foreach (var entry in this.AutomationEntries)
      {
        List<FrameworkElement> locFrameworkElements = entry.GetVisualisation(ref position, locPosition);
        FrameworkElements.AddRange(locFrameworkElements);
        // Only the point each child leaves behind is included, not the starting position. With no
        // children the rectangle stays NaN and is drawn at 0,0 with zero size.
        UpdateEnclosingRect(position.x, position.y);
      }

      var border = GetRectangleFromRect(this.EnclosingRect);
      border.Stroke = Brushes.Green;
      border.StrokeThickness = 3.0D;
      border.Fill = Brushes.Green;
      border.Opacity = 0.2D;


      // The Tag lets code handling the shape get back to this container.
      border.Tag = this;

      FrameworkElements.Add(border);
      return FrameworkElements;
    }

    protected static Rectangle GetRectangleFromRect(Rect rect)
    {
      var ret = new Rectangle();
      // NaN edges count as 0. For example, X1=10, X2=40, Y1=5 and Y2=25 give width 30, height 20
      // and a margin of (10,5).
      double x1 = double.IsNaN(rect.X1) ? 0 : rect.X1;
      double x2 = double.IsNaN(rect.X2) ? 0 : rect.X2;
      double y1 = double.IsNaN(rect.Y1) ? 0 : rect.Y1;
      double y2 = double.IsNaN(rect.Y2) ? 0 : rect.Y2;
      ret.Width = x2 - x1;
      ret.Height = y2 - y1;
      // since the corners can be skewed, we cannot set 2 corners, so just move it to the top left.
      ret.Margin = new Thickness(x1, y1, 0, 0);
      return ret;

    }

    protected void UpdateEnclosingRect(double x, double y)
    {
      Rect rect = this.EnclosingRect;
      // Each edge only moves outward. For example, with X1=10 and X2=40, a point at x=50 sets X2
      // to 50 and a point at x=5 sets X1 to 5.
      if (double.IsNaN(rect.X1) || rect.X1 > x)
      {
        rect.X1 = x;
      }

      if (double.IsNaN(rect.X2) || rect.X2 < x)
      {
        rect.X2 = x;
      }

      if (double.IsNaN(rect.Y1) || rect.Y1 > y)
      {
        rect.Y1 = y;
      }

      if (double.IsNaN(rect.Y2) || rect.Y2 < y)
      {
        rect.Y2 = y;
      }

      this.EnclosingRect = rect;
    }
  }
}
