/*
 * Tracks the four corners of the table grid in three forms each: the absolute stage position, the
 * ideal grid position, and their difference as an offset. Callers first mark the lower-left and
 * upper-right corners as set. They then derive the remaining grid corners from the pitch and grid
 * size with UpdateGridPositionsWithPitchAndDimensions. Finally they call UpdateOffsets to turn
 * absolute minus grid into offsets, so the offsets are only as current as the last UpdateOffsets
 * call.
 */
using WELRORA.MoveApi;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.TableMapSetupWizard.Models
{
    public class CornerPositions : BindableBase
    {
        /// <summary>
        /// Both flags must be true before the grid can be derived; they start false.
        /// </summary>
        public bool IsLowerLeftPositionSet { get { return GetProperty<bool>(); } set { SetProperty(value); } }
        public bool IsUpperRightPositionSet { get { return GetProperty<bool>(); } set { SetProperty(value); } }

        public Position LowerLeftPositionAbsolute { get { return GetProperty<Position>(); } set { SetProperty(value); } }
        public Position UpperRightPositionAbsolute { get { return GetProperty<Position>(); } set { SetProperty(value); } }
        public Position UpperLeftPositionAbsolute { get { return GetProperty<Position>(); } set { SetProperty(value); } }
        public Position LowerRightPositionAbsolute { get { return GetProperty<Position>(); } set { SetProperty(value); } }

        public Position LowerLeftPositionOffset { get { return GetProperty<Position>(); } set { SetProperty(value); } }
        public Position UpperRightPositionOffset { get { return GetProperty<Position>(); } set { SetProperty(value); } }
        public Position UpperLeftPositionOffset { get { return GetProperty<Position>(); } set { SetProperty(value); } }
        public Position LowerRightPositionOffset { get { return GetProperty<Position>(); } set { SetProperty(value); } }

        public Position LowerLeftPositionGrid { get { return GetProperty<Position>(); } set { SetProperty(value); } }
        public Position UpperRightPositionGrid { get { return GetProperty<Position>(); } set { SetProperty(value); } }
        public Position UpperLeftPositionGrid { get { return GetProperty<Position>(); } set { SetProperty(value); } }
        public Position LowerRightPositionGrid { get { return GetProperty<Position>(); } set { SetProperty(value); } }

        /// <summary>
        /// Every Position starts as a fresh instance, so the update methods can read coordinates
        /// without null checks.
        /// </summary>
        public CornerPositions()
        {
            LowerLeftPositionAbsolute = new Position();
            LowerLeftPositionOffset = new Position();
            LowerLeftPositionGrid = new Position();
            
            UpperRightPositionAbsolute = new Position();
            UpperRightPositionOffset = new Position();
            UpperRightPositionGrid = new Position();

            UpperLeftPositionAbsolute = new Position();
            UpperLeftPositionOffset = new Position();
            UpperLeftPositionGrid = new Position();

            LowerRightPositionAbsolute = new Position();
            LowerRightPositionOffset = new Position();
            LowerRightPositionGrid = new Position();

            IsLowerLeftPositionSet = false;
            IsUpperRightPositionSet = false;
        }

        /// <summary>
        /// Nothing happens unless both measured corners are flagged and the grid has at least one
        /// column and one row. LowerLeftPositionGrid is read but never written here, so it must
        /// already hold the lower-left grid point.
        /// </summary>
        public void UpdateGridPositionsWithPitchAndDimensions(int columns, int rows, double pitchXInM, double pitchYInM)
        {
            if (IsLowerLeftPositionSet && IsUpperRightPositionSet && (columns > 0) && (rows > 0))
            {
                Position upperRight = new Position();
                // The upper-right corner lies at lower coordinates. With LowerLeftPositionGrid.x
                // at 0.1, 5 columns and a pitch of 0.01, x is 0.1 - 4 * 0.01 = 0.06; a single
                // column leaves x equal to the lower left.
                upperRight.x = LowerLeftPositionGrid.x - (columns - 1) * pitchXInM;
                upperRight.y = LowerLeftPositionGrid.y - (rows - 1) * pitchYInM;
                // Height and p are not derived from the pitch, so they are taken from the measured
                // upper-right corner.
                upperRight.z = UpperRightPositionAbsolute.z;
                upperRight.p = UpperRightPositionAbsolute.p;

                UpperRightPositionGrid = upperRight;

                Position lowerRight = new Position();
                lowerRight.x = UpperRightPositionGrid.x;
                lowerRight.y = LowerLeftPositionGrid.y;
                lowerRight.z = UpperRightPositionGrid.z;
                lowerRight.p = UpperRightPositionGrid.p;

                LowerRightPositionGrid = lowerRight;
                // The derived corners also become their absolute positions, since only the
                // lower-left and upper-right corners are measured.
                LowerRightPositionAbsolute = new Position(LowerRightPositionGrid);

                Position upperLeft = new Position();
                upperLeft.x = LowerLeftPositionGrid.x;
                upperLeft.y = UpperRightPositionGrid.y;
                upperLeft.z = LowerLeftPositionGrid.z;
                upperLeft.p = LowerLeftPositionGrid.p;

                UpperLeftPositionGrid = upperLeft;
                UpperLeftPositionAbsolute = new Position(UpperLeftPositionGrid);
            }
        }

        /// <summary>
        /// Call after the grid update; each offset is absolute minus grid for its own corner.
        /// </summary>
        public void UpdateOffsets()
        {
            LowerLeftPositionOffset = Position.Subtract(LowerLeftPositionAbsolute, LowerLeftPositionGrid);
            LowerRightPositionOffset = Position.Subtract(LowerRightPositionAbsolute, LowerRightPositionGrid);
            UpperLeftPositionOffset = Position.Subtract(UpperLeftPositionAbsolute, UpperLeftPositionGrid);
            UpperRightPositionOffset = Position.Subtract(UpperRightPositionAbsolute, UpperRightPositionGrid);
        }
    }
}
