/*
 * Builds an in-memory sample catalogue of result-code groups for wire, ball and die tests, each a
 * ResultCodeGroup that holds its own list of ResultCode entries. The single static method returns
 * eleven groups numbered 1 to 11. It constructs them afresh on every call, so callers may edit,
 * reorder or serialize the result without affecting later calls. Each entry has a description, a
 * disposition flag (only None or Failed here) and a percentage switch. That switch is true for
 * just one entry, code 1 of the Total Ball Shear group.
 */
using System.Collections.Generic;

namespace WELRORA.ResultCodesCore
{
    /// <summary>
    /// Holds no state, and its only member is static, so it is used without an instance. The group
    /// numbers here become the first number in image file names. Group 1, code 4 maps through
    /// ResultCode.GetPathPicture to RCOD_000001_000004 plus an extension, which is the name the
    /// image helpers and SaveStockImages work with. The sample codes set only IndexResultCode. That
    /// leaves the XML-ignored IndexResultCodeGroup field of each ResultCode at 0, so the owning
    /// group is known only from the list that contains it.
    /// </summary>
    public class ExampleData
    {
        #region Methods

        /// <summary>
        /// Generate a small sample list
        /// </summary>
        public static List<ResultCodeGroup> GenerateSampleResultCodeGroup()
        {
            // Each group starts at index 0 with a no-grading entry marked None, and every group
            // except group 10 ends with an Other entry marked None. Indexes are not always
            // contiguous: in Ball Shear (group 7) the Other entry sits at list position 6 but has
            // index 8. Position and IndexResultCode can therefore differ. ResultCode equality
            // compares only IndexResultCode, so Wire Break (index 1, group 1) and Neck (Haz) Break
            // (index 1, group 3) compare equal.
            return new List<ResultCodeGroup>
            {
                new ResultCodeGroup{IndexResultCodeGroup = 1, Description = "Wire Pull (Ball-Wedge)", ResultCodes = new List<ResultCode>
                    {
                        new ResultCode{IndexResultCode = 0, Description = "No Grading", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 1, Description = "Wire Break", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 2, Description = "Neck (Haz) Break", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 3, Description = "Wedge (Heel) Break", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 4, Description = "Ball Bond Failure", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 5, Description = "Ball Metal Lift", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 6, Description = "Wedge Bond Failure", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 7, Description = "Wedge Metal Lift", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 8, Description = "Other", FailCode = ENResultCodeActions.None, UsePercentage = false},
                    }
                },
                new ResultCodeGroup{IndexResultCodeGroup = 2, Description = "Wire Pull (Wedge-Wedge)", ResultCodes = new List<ResultCode>
                    {
                        new ResultCode{IndexResultCode = 0, Description = "No Grading", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 1, Description = "Wire Break", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 2, Description = "Wedge (Heel) Break left (1)", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 3, Description = "Wedge (Heel) Break right (2)", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 4, Description = "Wedge Bond Failure left (1)", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 5, Description = "Wedge Bond Failure right (2)", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 6, Description = "Double Wedge Bond Failure", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 7, Description = "Wedge Metal Lift left (1)", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 8, Description = "Wedge Metal Lift right (2)", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 9, Description = "Double Wedge Metal Lift", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 10, Description = "Other", FailCode = ENResultCodeActions.None, UsePercentage = false},
                    }
                },
                new ResultCodeGroup{IndexResultCodeGroup = 3, Description = "Wire Tweezer Pull", ResultCodes = new List<ResultCode>
                    {
                        new ResultCode{IndexResultCode = 0, Description = "No Grading", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 1, Description = "Neck (Haz) Break", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 2, Description = "Wire Break", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 3, Description = "Ball Bond Failure", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 4, Description = "Ball Metal Lift", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 5, Description = "IMC failure", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 6, Description = "Tool Error", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 7, Description = "Other", FailCode = ENResultCodeActions.None, UsePercentage = false},
                    }
                },
                new ResultCodeGroup{IndexResultCodeGroup = 4, Description = "Wire Shear (Ball)", ResultCodes = new List<ResultCode>
                    {
                        new ResultCode{IndexResultCode = 0, Description = "No Grading", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 1, Description = "Ball Shear", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 2, Description = "IMC Failure", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 3, Description = "Bond Crater", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 4, Description = "Bond Failure", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 5, Description = "Test Error", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 6, Description = "Other", FailCode = ENResultCodeActions.None, UsePercentage = false},
                    }
                },
                new ResultCodeGroup{IndexResultCodeGroup = 5, Description = "Wire Shear (Wedge)", ResultCodes = new List<ResultCode>
                    {
                        new ResultCode{IndexResultCode = 0, Description = "No Grading", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 1, Description = "Wedge Shear", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 2, Description = "IMC Failure", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 3, Description = "Bond Crater", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 4, Description = "Bond Failure", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 5, Description = "Pad Crater", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 6, Description = "Other", FailCode = ENResultCodeActions.None, UsePercentage = false},
                    }
                },
                new ResultCodeGroup{IndexResultCodeGroup = 6, Description = "Ball Pull", ResultCodes = new List<ResultCode>
                    {
                        new ResultCode{IndexResultCode = 0, Description = "No Grading", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 1, Description = "1A Ductile", FailCode = ENResultCodeActions.None, UsePercentage = false},
                         new ResultCode{IndexResultCode = 2, Description = "1B Quasi Ductile", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 3, Description = "2A Pad Lift", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 4, Description = "2B Pad Crater", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 5, Description = "3 Non Wet", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 6, Description = "4A Brittle", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 7, Description = "4B Quasi Brittle", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 8, Description = "5 Ball Extrusion", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 9, Description = "Other", FailCode = ENResultCodeActions.None, UsePercentage = false},
                    }
                },
                new ResultCodeGroup{IndexResultCodeGroup = 7, Description = "Ball Shear", ResultCodes = new List<ResultCode>
                    {
                        new ResultCode{IndexResultCode = 0, Description = "No Grading", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 1, Description = "Ductile", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 2, Description = "Pad Lift", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 3, Description = "Pad Lift with Cratering", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 4, Description = "Ball Lift", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 5, Description = "Interfacial Break", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 8, Description = "Other", FailCode = ENResultCodeActions.None, UsePercentage = false},
                    }
                },
                new ResultCodeGroup{IndexResultCodeGroup = 8, Description = "Die Pull", ResultCodes = new List<ResultCode>
                    {
                        new ResultCode{IndexResultCode = 0, Description = "No Grading", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 1, Description = "Die Bond Failure", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 2, Description = "Substrate Fracture", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 3, Description = "Bond Fracture", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 4, Description = "Substrate Bond Failure", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 5, Description = "Active Layer Fracture", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 6, Description = "Die Fracture", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 7, Description = "Test Failure", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 8, Description = "Other", FailCode = ENResultCodeActions.None, UsePercentage = false},
                    }
                },
                new ResultCodeGroup{IndexResultCodeGroup = 9, Description = "Die Shear", ResultCodes = new List<ResultCode>
                    {
                        new ResultCode{IndexResultCode = 0, Description = "No Grading", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 1, Description = "Die Bond Failure", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 2, Description = "Substrate Fracture", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 3, Description = "Bond Fracture", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 4, Description = "Substrate Bond Failure", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 5, Description = "Die Fracture", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 6, Description = "Active Layer Fracture", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 7, Description = "Test Failure", FailCode = ENResultCodeActions.Failed, UsePercentage = false},
                        new ResultCode{IndexResultCode = 8, Description = "Other", FailCode = ENResultCodeActions.None, UsePercentage = false},
                    }
                },
                new ResultCodeGroup{IndexResultCodeGroup = 10, Description = "Total Ball Shear", ResultCodes = new List<ResultCode>
                    {
                        new ResultCode{IndexResultCode = 0, Description = "No grading", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 1, Description = "IMC Fracture", FailCode = ENResultCodeActions.None, UsePercentage = true}
                    }
                },
                new ResultCodeGroup{IndexResultCodeGroup = 11, Description = "Impact", ResultCodes = new List<ResultCode>
                    {
                        new ResultCode{IndexResultCode = 0, Description = "No grading", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 1, Description = "Through solder (ductile)", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 2, Description = "Interface solder and intermetallic layer", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 3, Description = "Through intermetallic layer (brittle)", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 4, Description = "Interface intermetallic layer and metalPad (brittle)", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 5, Description = "Laminate under pad (brittle)", FailCode = ENResultCodeActions.None, UsePercentage = false},
                        new ResultCode{IndexResultCode = 6, Description = "Other", FailCode = ENResultCodeActions.None, UsePercentage = false},
                    }
                }
            };
        }

        #endregion Methods
    }
}
