/*
 * Holds a strip map as a grid of bin-code cells and converts between that grid and an array of row
 * strings, one string per row with one character per cell. The matrix is indexed [x, y], where x
 * is the column within a row string and y is the row. Every loop takes its bounds from
 * SubstrateMapSizeX and SubstrateMapSizeY, not from the array's own lengths. MapData builds
 * instances through CreateMatrixFromBincodeArrayString, and BincodeArrayStringFromBincodeMatrix
 * turns a grid back into rows; the round trip keeps each cell's character.
 */
using System;
using System.Linq;
using System.Text;

using WELRORA.SigmaInterfaces;

namespace WELRORA.SecsGemDataStructures
{
    /// <summary>
    /// This class has its own <see cref="IBincodeData"/> matrix and does not refer to a <see cref="ISubstrateOverlay"/> that has a <see cref="IBincodeMap"/>.
    /// </summary>
    public class StripmapData : ISubstrateMapData
    {
        /// <summary>
        /// Has the substrateId value to be added in a stripMap (SD_1.4.6.3/E228). Note:
        ///SubstrateId is "the unique alphanumeric identifier of the ocnnected substrate on which the substrate map is based.” [SD_1.4.6.3/E228 § 5.2.5.1]
        ///When the SubstrateType of the substrate data is 0 or 1 the ObjectId shall be the ObjectId filled in the substrate data.
        ///When the SubstrateType of the substrate data is 2 the ObjectId shall be the ObjectId filled in the substrate data or an element from its ConnectedObjects.
        /// </summary>
        public string ObjectId { get; set; }

        /// <summary>
        /// Contains the result of the data (typically produced by test equipment) it is a two dimensional matrix which has <see cref="SubstrateMapSizeX"/> columns and <see cref="SubstrateMapSizeY"/> rows
        /// </summary>
        public IBincodeData[,] BincodeMatrix { get; set; }
        /// <summary>
        /// Compared in Equals and hashed; MapData.ParseE142MapData sets it to 0.
        /// </summary>
        public byte OriginLocation { get; set; }
        /// <summary>
        /// Column count, equal to the length of each row string; it must match the matrix's first
        /// dimension.
        /// </summary>
        public int SubstrateMapSizeX { get; set; }

        public int SubstrateMapSizeY { get; set; }


        public StripmapData() { }

        /// <summary>
        /// Allocates a fresh matrix of the copied sizes but copies each cell as a reference, so the
        /// copy and the original share cell objects. A null orig leaves every property at its
        /// default.
        /// </summary>
        public StripmapData(StripmapData orig)
        {
            if (orig != null)
            {
                ObjectId = orig.ObjectId;
                SubstrateMapSizeX = orig.SubstrateMapSizeX;
                SubstrateMapSizeY = orig.SubstrateMapSizeY;
                OriginLocation = orig.OriginLocation;
                if (orig.BincodeMatrix == null)
                {
                    this.BincodeMatrix = null;
                }
                else
                {
                    BincodeMatrix = new IBincodeData[SubstrateMapSizeX, SubstrateMapSizeY];
                    for (int x = 0; x < SubstrateMapSizeX; ++x)
                    {
                        for (int y = 0; y < SubstrateMapSizeY; ++y)
                        {
                            this.BincodeMatrix[x, y] = orig.BincodeMatrix[x, y];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each y, appends the Bincode of columns 0 to X-1 in order, so a top row holding 'A',
        /// 'B', '.' gives "AB.". Returns null when the input is null or either size is zero or
        /// less. Every cell must be non-null.
        /// </summary>
        public static string[] BincodeArrayStringFromBincodeMatrix(ISubstrateMapData stripmapdata)
        {
            if (stripmapdata != null && stripmapdata.SubstrateMapSizeX > 0 && stripmapdata.SubstrateMapSizeY > 0)
            {
                string[] bincodeRows = new string[stripmapdata.SubstrateMapSizeY];
                for (int y = 0; y < stripmapdata.SubstrateMapSizeY; ++y)
                {
                    bincodeRows[y] = string.Empty;
                    for (int x = 0; x < stripmapdata.SubstrateMapSizeX; ++x)
                    {
                        bincodeRows[y] = string.Format("{0}{1}", bincodeRows[y], stripmapdata.BincodeMatrix[x, y].Bincode);
                    }
                }
                return bincodeRows;
            }
            return null;
        }

        public ISubstrateMapData Clone()
        {
            return new StripmapData(this);
        }

        /// <summary>
        /// Y is the number of strings and X is the length of the first one, so ["AB.","C.D"] gives
        /// X = 3, Y = 2 and 'D' at BincodeMatrix[2, 1]. Every row must be at least X characters
        /// long; MapData checks for equal lengths before calling. A null array changes nothing, and
        /// an empty one sets Y to 0 but keeps X and the matrix.
        /// </summary>
        public void CreateMatrixFromBincodeArrayString(string[] bincodearraystrings)
        {
            if (bincodearraystrings != null)
            {
                SubstrateMapSizeY = bincodearraystrings.Length;
                var firstRow = bincodearraystrings.FirstOrDefault();
                if (firstRow != null)
                {
                    SubstrateMapSizeX = firstRow.Length;
                    if (SubstrateMapSizeY > 0 && SubstrateMapSizeX > 0)
                    {
                        BincodeMatrix = new IBincodeData[SubstrateMapSizeX, SubstrateMapSizeY];
                        for (int i = 0; i < SubstrateMapSizeY; ++i)
                        {
                            var bincodearraystring = bincodearraystrings[i];
                            for (int j = 0; j < SubstrateMapSizeX; ++j)
                            {
                                char bc = (bincodearraystring[j]);
                                BincodeMatrix[j, i] = new BincodeData
                                {
                                    Bincode = bc,
                                    IsTested = false
                                };

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// rows becomes SubstrateMapSizeY and cols becomes SubstrateMapSizeX, so (2, 3, 'X') yields
        /// a 3-by-2 grid of untested 'X' cells. If either count is zero or less, the sizes are
        /// still stored but the matrix is left as it was.
        /// </summary>
        public void CreateBincodeMatrixFromMatrixDimension(int rows, int cols, char priority)
        {
            SubstrateMapSizeX = cols;
            SubstrateMapSizeY = rows;
            if (SubstrateMapSizeY > 0 && SubstrateMapSizeX > 0)
            {
                BincodeMatrix = new IBincodeData[SubstrateMapSizeX, SubstrateMapSizeY];
                for (int y = 0; y < SubstrateMapSizeY; ++y)
                    for (int x = 0; x < SubstrateMapSizeX; ++x)
                        BincodeMatrix[x, y] = new BincodeData
                        {
                            Bincode = priority,
                            IsTested = false
                        };
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(string.Format("{0} = {1}", "ObjectId", ObjectId));
            sb.Append("; ");
            sb.Append("; ");
            sb.Append(string.Format("{0} = {1}", "OriginLocation", OriginLocation));
            sb.Append("; ");
            sb.Append(string.Format("{0} = {1}", "SubstrateMapSizeX", SubstrateMapSizeX));
            sb.Append("; ");
            sb.AppendLine(string.Format("{0} = {1}", "SubstrateMapSizeY", SubstrateMapSizeY));

            sb.Append("; ");

            if (BincodeMatrix != null)
            {
                sb.AppendLine("BincodeMatrix");
                for (int y = 0; y < SubstrateMapSizeY; ++y)
                {
                    for (int x = 0; x < SubstrateMapSizeX; ++x)
                    {
                        sb.Append(string.Format("{0}", BincodeMatrix[x, y].Bincode));
                    }
                    sb.AppendLine();
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Equal when the four scalar fields match and, for a non-empty grid, every cell pair is
        /// equal by the cell's own Equals. For BincodeData that means IsTested and Bincode both
        /// match.
        /// </summary>
        public override bool Equals(object obj)
        {
            StripmapData stripmapdata = obj as StripmapData;
            if (null != stripmapdata)
            {
                if (ObjectId != stripmapdata.ObjectId)
                {
                    return false;
                }

                if (OriginLocation != stripmapdata.OriginLocation)
                {
                    return false;
                }

                if (SubstrateMapSizeX != stripmapdata.SubstrateMapSizeX)
                {
                    return false;
                }

                if (SubstrateMapSizeY != stripmapdata.SubstrateMapSizeY)
                {
                    return false;
                }

                // Returns false when one matrix is present and the other is missing, before the
                // cell loop indexes into the other instance's matrix.
                if (SubstrateMapSizeX > 0 && SubstrateMapSizeY > 0 && (BincodeMatrix == null) != (stripmapdata.BincodeMatrix == null))
                {
                    return false;
                }

                if (SubstrateMapSizeX > 0 && SubstrateMapSizeY > 0 && BincodeMatrix != null)
                {
                    for (int x = 0; x < SubstrateMapSizeX; ++x)
                    {
                        for (int y = 0; y < SubstrateMapSizeY; ++y)
                        {
                            if (!BincodeMatrix[x, y].Equals(stripmapdata.BincodeMatrix[x, y]))
                            {
                                return false;
                            }
                        }
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Leaves the cells out, which stays consistent with Equals because equal instances always
        /// match on these four fields.
        /// </summary>
        public override int GetHashCode()
        {
            return
                (ObjectId != null ? ObjectId.GetHashCode() : 0) ^
                OriginLocation.GetHashCode() ^
                SubstrateMapSizeX.GetHashCode() ^
                SubstrateMapSizeY.GetHashCode();
        }

    }

}
