/*
 * Pairs a position with a flag saying whether it is relative and a read-only changed marker, and
 * offers static Add and Substract to combine two such pairs. The static DetectedZHeight is shared
 * by all instances and carries a measured Z into the next Add, which consumes it; the
 * parameterless constructor also clears it.
 */
using WELRORA.MoveApi;

namespace AutomationModel.Entries
{
    public class PositionWithIsRelative
    {
		public Position Position { get; set; }
		public bool IsRelative { get; set; }
		public bool IsChanged { get; private set; }

		public static double? DetectedZHeight { get; set; }

		public override string ToString()
		{
			return $"P: {Position}, R={IsRelative}, C={IsChanged}";
		}

		public PositionWithIsRelative()
        {
            Position = new Position();
            IsRelative = true;
            IsChanged = false;
            DetectedZHeight = null;
        }

		public PositionWithIsRelative(Position pos, bool isrelative, bool ischanged=false)
		{
			Position = pos;
			IsRelative = isrelative;
			IsChanged = ischanged;
		}

		public PositionWithIsRelative(PositionWithIsRelative poswithisrelative)
		{
			// Shares the same Position instance as the source rather than copying it, and the
			// changed flag always starts false.
			Position = poswithisrelative.Position;
			IsRelative = poswithisrelative.IsRelative;
			IsChanged = false;
		}

		/// <summary>
		/// If both inputs are absolute, the result is a copy of pos2 alone. Otherwise the positions
		/// are summed, and the result is relative only when both inputs are; for example, relative
		/// plus absolute gives an absolute sum.
		/// </summary>
		public static PositionWithIsRelative Add(PositionWithIsRelative pos1, PositionWithIsRelative pos2, bool enablechangetracking = true)
		{
			// if no position is relative, do this only if changed, else return second position!
			if (!pos1.IsRelative && !pos2.IsRelative)
                return new PositionWithIsRelative(pos2) { IsChanged = enablechangetracking };

            var pos = new PositionWithIsRelative(Position.Add(pos1.Position, pos2.Position) , pos1.IsRelative && pos2.IsRelative) { IsChanged = enablechangetracking };

			// if the Z height has been measured, set this value
			if (DetectedZHeight != null)
			{
				pos.Position.z = (double)DetectedZHeight;
				DetectedZHeight = null;
			}
			return pos;
        }

		/// <summary>
		/// Mirrors Add, except that two absolute inputs yield a copy of pos1 and DetectedZHeight is
		/// not applied.
		/// </summary>
		public static PositionWithIsRelative Substract(PositionWithIsRelative pos1, PositionWithIsRelative pos2, bool enablechangetracking = true)
		{
            // if no position is relative, do this only if changed
            if (!pos1.IsRelative && !pos2.IsRelative)
                return new PositionWithIsRelative(pos1) { IsChanged = enablechangetracking };

            return new PositionWithIsRelative(Position.Subtract(pos1.Position, pos2.Position), pos1.IsRelative && pos2.IsRelative) { IsChanged = enablechangetracking };
        }
    }
}
