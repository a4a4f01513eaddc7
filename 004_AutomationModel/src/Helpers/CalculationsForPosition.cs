/*
 * Geometry helpers for test positions. They find a point a given percentage along a vector, a
 * point offset perpendicular to a wire vector together with a rotation angle, and convert between
 * vector, Halcon and sigma angles in degrees. Conversions negate the angle and, depending on the
 * flags, add 180 for quadrant or direction and 90 in wire-detect mode. They use C#'s %, which
 * keeps the dividend's sign, so -30 % 360 stays -30. The Sigma-to-other methods undo these steps
 * in reverse order, and both position methods return null instead of throwing.
 */
using System;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;

namespace AutomationModel.Helpers
{
    public static class CalculationsForPosition
    {
        /// <summary>
        /// Degrees added in wire-detect mode, by AngleToSigmaAngle only when the move is not across
        /// the wire, and subtracted again by the reverse conversions.
        /// </summary>
        private const double pullHookCompensationAngle = 90;

        #region CalculateActualPercentagePosition

        /// <summary>
        /// Interpolates each axis as start + percentage/100 × vector. For example, start (10, 0,
        /// 5), vector (20, -4, 0) and 25 give (15, -1, 5). Percentages outside 0–100 extrapolate
        /// past either end, and null inputs give null.
        /// </summary>
        public static Position CalculateActualPercentagePosition(Position startPoint, BasePELVILIAVector endPointVector, double distanceFromStartPointAsPercentage)
        {
            try
            {
                if (startPoint is not null && endPointVector is not null)
                {
                    //Calculate the actual position the test will be run from base on the percentage entered by the user
                    Position pmidpoint = new Position();

                    pmidpoint.x = startPoint.x + ((distanceFromStartPointAsPercentage / 100) * (endPointVector.x));
                    pmidpoint.y = startPoint.y + ((distanceFromStartPointAsPercentage / 100) * (endPointVector.y));

                    pmidpoint.z = startPoint.z + ((distanceFromStartPointAsPercentage / 100) * (endPointVector.z));


                    return pmidpoint;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Returns null unless wireDetectMode is set and endPointVector is non-null. A zero-length
        /// vector, or a null actualPercentagePosition, throws inside the try and also yields null.
        /// z comes from actualPercentagePosition, and p holds the sigma angle, sometimes turned by
        /// 180.
        /// </summary>
        public static Position CalculateDistanceFromWireVector(bool wireDetectMode, double distanceFrom, Position actualPercentagePosition, bool clockwise, bool left, bool acrossTheWire, BasePELVILIAVector endPointVector)
        {
            Position position3Rd = null;

            try
            {
                #region 2 point Calculation of Distance from Wire

                if (wireDetectMode)
                {
                    if (endPointVector is not null)
                    {
                        double angle = 0;

                        if (endPointVector.x == 0 && endPointVector.y == 0)
                        {
                            throw new ArgumentNullException();
                        }

                        // Converts vector to radians, then degrees, then sigma angle. For example,
                        // (3, 4) gives about 53.13, which is negated to -53.13, then 90 is added
                        // to give 36.87 when not across the wire; across the wire it stays -53.13.
                        angle = CalculateAngleInRadiansFromVector(endPointVector);
                        angle = AngleToSigmaAngle(SiUnitsBase.DegreesFromRadians(angle), wireDetectMode, clockwise, acrossTheWire);

                        //Easiest way to think what's happening here is to imagine a right angled triangle
                        //Take Endpoint of the linevector, the Midpoint of test & the midpoint but moved distanceFrom perpendicular to the wire. (this is the hypotenuse)

                        //the vector is:
                        var tocalcnormalvector = new BaseXYVector() { x = endPointVector.x, y = endPointVector.y };
                        // Scaling by distanceFrom divided by the vector's length makes both
                        // perpendicular moves exactly distanceFrom long.
                        var vectormag = tocalcnormalvector.Distance();
                        var normalscalefactor = vectormag == 0 ? 0 : distanceFrom / vectormag;

                        //the 2 vectors we want go make from the actual position normal to the wire are:
                        var movepositiveupwards = new BaseXYVector() { x = -normalscalefactor * tocalcnormalvector.y, y = normalscalefactor * tocalcnormalvector.x };
                        // The vector above is (-y, x), the wire turned 90° counter-clockwise; this
                        // one is (y, -x), turned clockwise. For example, (3, 4) with distanceFrom
                        // 2 gives factor 0.4, so the moves are (-1.6, 1.2) and (1.6, -1.2).
                        var movenegativedownwards = new BaseXYVector() { x = normalscalefactor * tocalcnormalvector.y, y = -normalscalefactor * tocalcnormalvector.x };

                        // Across the wire always takes the counter-clockwise side and the unturned
                        // angle, whatever clockwise and left are.
                        if (acrossTheWire)
                        {
                            position3Rd = new Position
                            {
                                x = movepositiveupwards.x + actualPercentagePosition.x,
                                y = movepositiveupwards.y + actualPercentagePosition.y,
                                z = actualPercentagePosition.z,
                                p = angle
                            };
                        }
                        else
                        {
                            // Left takes the counter-clockwise side and right the clockwise side.
                            // The angle gets an extra 180 for clockwise with right and for
                            // counter-clockwise with left.
                            if (clockwise)
                            {
                                if (left)
                                {
                                    position3Rd = new Position
                                    {
                                        x = movepositiveupwards.x + actualPercentagePosition.x,
                                        y = movepositiveupwards.y + actualPercentagePosition.y,
                                        z = actualPercentagePosition.z,
                                        p = angle
                                    };
                                }
                                else
                                {
                                    position3Rd = new Position
                                    {
                                        x = movenegativedownwards.x + actualPercentagePosition.x,
                                        y = movenegativedownwards.y + actualPercentagePosition.y,
                                        z = actualPercentagePosition.z,
                                        p = angle + 180
                                    };
                                }
                            }
                            else
                            {
                                if (left)
                                {
                                    position3Rd = new Position
                                    {
                                        x = movepositiveupwards.x + actualPercentagePosition.x,
                                        y = movepositiveupwards.y + actualPercentagePosition.y,
                                        z = actualPercentagePosition.z,
                                        p = angle + 180
                                    };
                                }
                                else
                                {
                                    position3Rd = new Position
                                    {
                                        x = movenegativedownwards.x + actualPercentagePosition.x,
                                        y = movenegativedownwards.y + actualPercentagePosition.y,
                                        z = actualPercentagePosition.z,
                                        p = angle
                                    };
                                }
                            }
                        }
                    }
                }
                #endregion
                return position3Rd;

            }
            catch { return null; }
        }

        /// <summary>
        /// x == 0 is handled apart: a positive y gives π/2 and any other y, including 0, gives
        /// 3π/2. Atan2 returns values in (-π, π], so straight down would otherwise come out as
        /// -π/2.
        /// </summary>
        public static double CalculateAngleInRadiansFromVector(BaseXYVector vector)
        {
            if (vector.x == 0)
            {
                if (vector.y > 0)
                {
                    return Math.PI / 2.0;

                }
                else return 3 * Math.PI / 2.0;
            }
            return Math.Atan2(vector.y, vector.x);
        }

        /// <summary>
        /// Negates the angle, so 53.13 becomes -53.13. In wire mode it adds 90 unless across the
        /// wire, then applies % 360, which keeps the sign (-400 % 360 is -40). Outside wire mode no
        /// wrapping is done.
        /// </summary>
        public static double AngleToSigmaAngle(double angle, bool wireDetectMode, bool clockWise, bool acrossTheWire)
        {
            // angle is zero for if linevector x = 1, y = 0
            //angle is 90 for if linevector x = 0, y = 1 
            //angle is 180 for if linevector x = -1, y = 0
            //angle is -90 for if linevector x = 0, y = -1

            var a = angle * -1;

            if (wireDetectMode)
            {
                a = acrossTheWire ? a % 360 : (a + pullHookCompensationAngle) % 360;
            }
            return a;
        }

        /// <summary>
        /// In wire mode it negates, adds 180 unless quadrant B, adds 90, and adds 180 again when
        /// counter-clockwise, wrapping after each step. For example, 30 in quadrant B, clockwise,
        /// gives -30 then 60. Outside B it gives 150, then 240, then 60 when counter-clockwise (420
        /// % 360). Otherwise ignoreRotation uses startPosition.p unnegated, and quadrant B adds
        /// 180.
        /// </summary>
        public static double HalconAngleToSigmaAngle(double calchalconangle, bool wireDetectMode, bool clockWise, bool ignoreRotation, Position startPosition, ENTestQuadrant quadrant)
        {
            var a = calchalconangle * -1;

            if (wireDetectMode)
            {
                if (quadrant != ENTestQuadrant.B) { a = (a + 180) % 360; }
                a = (a + pullHookCompensationAngle) % 360;
                a = clockWise ? a : (a + 180) % 360;
            }
            else
            {
                if (ignoreRotation) { a = startPosition.p; }
                if (quadrant == ENTestQuadrant.B) { a = (a + 180) % 360; }
            }
            return a;
        }

        /// <summary>
        /// Reverses HalconAngleToSigmaAngle without its quadrant flip: in wire mode it undoes the
        /// counter-clockwise 180°, then the 90°, then the negation. With ignoreRotation and no wire
        /// detection, it returns the negated start angle. It does not reverse AngleToSigmaAngle,
        /// which adds no 180° (its caller turns the angle).
        /// </summary>
        public static double SigmaAngleToAngle(double angle, bool wireDetectMode, bool clockWise, bool ignoreRotation, Position startPosition)
        {
            double a = angle;

            if (wireDetectMode)
            {
                // Trace for sigma 60, clockwise: 60 - 90 gives -30, which is negated to 30.
                // AngleToSigmaAngle in wire mode, not across the wire, maps 30 back to 60.
                a = clockWise ? angle : (angle - 180) % 360;
                a = (a - pullHookCompensationAngle) % 360;
            }
            else if (ignoreRotation)
            {
                // startPosition must be non-null whenever ignoreRotation is set outside wire mode.
                a = startPosition.p;
            }
            a /= (-1);
            return a;
        }

        /// <summary>
        /// Undoes HalconAngleToSigmaAngle step by step in reverse. For example, sigma 60,
        /// clockwise, quadrant other than B: 60 - 90 gives -30, -30 - 180 gives -210, and negation
        /// gives 210; HalconAngleToSigmaAngle(210) returns 60. Outside wire mode quadrant B adds
        /// 180 instead of subtracting it, which is the same turn modulo 360.
        /// </summary>
        public static double SigmaAngleToHalconAngle(double angle, bool wireDetectMode, bool clockWise, bool ignoreRotation, Position startPosition, ENTestQuadrant quadrant)
        {
            //e.g  RECM SECTION BC  - where angle is the last successful angle found and nonzero

            double a = angle;
            if (wireDetectMode)
            {
                a = clockWise ? angle : (angle - 180) % 360;
                a = (a - pullHookCompensationAngle) % 360;
                if (quadrant != ENTestQuadrant.B) { a = (a - 180) % 360; }                
            }
            else
            {
                // startPosition must be non-null whenever ignoreRotation is set outside wire mode.
                if (ignoreRotation) { a = startPosition.p; }
                if (quadrant == ENTestQuadrant.B) { a = (a + 180) % 360; }
            }
            a /= -1;
            return a;
        }
    }
}
