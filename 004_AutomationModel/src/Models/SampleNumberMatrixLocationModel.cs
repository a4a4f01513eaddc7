namespace AutomationModel.Models
{
    /// <summary>
    /// Ties a sample's lot number and sequence number to a matrix position.
    /// </summary>
    public class SampleNumberMatrixLocationModel
    {
        /// <summary>
        /// The Number of the sample according to the Sample Number script.
        /// This number is reset to 1 when a new lot is opened meaning that number is unique within 1 lot.
        /// Other way of looking at it is that this will correspond to Sigma SampleNr. 
        /// Every sample read in the same lot will be read by Sigma as a different sample.
        /// 
        /// Note that this number may be higher than the NumberOf samples on a magazine because 
        /// a sample with the same sequnce nr can be read by the same slot.
        ///  then the sample is marked as discarded
        /// </summary>
        public int SampleNr { get; set; }

        /// <summary>
        /// The Last Number read on the sample according to the Sequence Number script.
        /// Has a value of 1 if old style samples without sequence numbers are used.
        /// </summary>
        public int LastSequenceNr { get; set; }
        /// <summary>
        /// LocationX and LocationY are nullable, so a sample can carry its numbers without having a
        /// position.
        /// </summary>
        public int? LocationX { get; set; }
        public int? LocationY { get; set; }
    }
}
