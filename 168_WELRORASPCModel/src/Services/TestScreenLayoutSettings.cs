namespace WELRORA.SPCModel.Services
{
    /// <summary>
    /// Layout of the test screen stored per method, form and GRR mode (XML serialised by
    /// DataGridServices). Columns are visible until a stored layout says otherwise.
    /// </summary>
    public class TestScreenLayoutSettings
    {
        public bool MeasurementsGridStartColumnVisible { get; set; } = true;
        public bool MeasurementsGridEndColumnVisible { get; set; } = true;
        public bool MeasurementsGridSerialNumberColumnVisible { get; set; } = true;
        public double DataGridAreaWidth { get; set; }
        public double ChartGridAreaWidth { get; set; }
        public bool MeasurementViewSelected { get; set; }
    }
}
