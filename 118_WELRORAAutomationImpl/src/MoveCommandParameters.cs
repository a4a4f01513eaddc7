/*
 * Parameters of a move automation command: a target position, plus flags for relative move, high
 * speed, spread and homing the P axis. Position is an alias of MovePosition, so both names read
 * and write the same value. WriteXml stores the command type, the position when it is set, and the
 * four flags under an element named after the runtime class, so a derived class writes its own
 * class name. ReadXml resets IsRelativeMove to false, then reads the elements back in any order
 * until the root end tag.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using System.Windows;
using WELRORA.SigmaInterfaces;

namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// Command parameters for performing an absolute move.
    /// </summary>
    public class MoveCommandParameters : BaseAutomationCommandParameters, IMoveCommandParameters, IAutomationCommandWithIsRelative, IEquatable<MoveCommandParameters>
    {
        #region Members

        /// <summary>
        /// HighSpeedMove starts true; the other three flags start false.
        /// </summary>
        private bool _highSpeedMove = true;
        private bool _isRelativeMove;
        private bool _spread;
        private bool _homePAxis;

        #endregion

        #region Constructor

        public MoveCommandParameters()
        {
            CommandType = ENAutomationCommandTypes.Move;
        }

        #endregion

        #region Properties implementation IMoveCommandParameters

        /// <summary>
        /// Gets or sets the move position.
        /// </summary>
        public Position MovePosition
        {
            // A plain auto property without change notification, unlike the flags. It may be null,
            // and WriteXml, ToString and Equals all allow for that.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the position to move to.
        /// </summary>
        /// <remarks>
        /// This is an alias property to allow legacy automation commands to work properly.
        /// </remarks>
        /// <seealso cref="MovePosition"/>
        public Position Position
        {
            get
            {
                // Reads through MovePosition, so a change made through either name is seen by
                // both.
                return MovePosition;
            }
            set
            {
                MovePosition = value;
            }
        }

        public bool IsRelativeMove
        {
            get
            {
                return _isRelativeMove;
            }
            set
            {
                if (_isRelativeMove != value)
                {
                    _isRelativeMove = value;
                    OnPropertyChanged("IsRelativeMove");
                }
            }
        }

        public bool HighSpeedMove
        {
            get
            {
                return _highSpeedMove;
            }
            set
            {
                if (_highSpeedMove != value)
                {
                    _highSpeedMove = value;
                    OnPropertyChanged("HighSpeedMove");
                }
            }
        }

        public bool Spread
        {
            get
            {
                return _spread;
            }

            set
            {
                if (_spread != value)
                {
                    _spread = value;
                    OnPropertyChanged("Spread");
                }
            }
        }

        public bool HomePAxis
        {
            get
            {
                return _homePAxis;
            }
            set
            {
                if (_homePAxis != value)
                {
                    _homePAxis = value;
                    OnPropertyChanged("HomePAxis");
                }
            }
        }

        #endregion


        #region Methods

        #region Methods BaseAutomationCommandParameters

        public override void ReadXml(XmlReader reader)
        {
            // To get a Move contains by default IsRelativeMove = false
            IsRelativeMove = false;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "CommandType":
                                CommandType = ParseCommandTypes(reader.ReadString());
                                break;
                            case "MovePosition":
                                // A new Position is created for every MovePosition element and
                                // fills itself from the reader, so an earlier value is replaced,
                                // not merged.
                                MovePosition = new Position();
                                MovePosition.ReadXml(reader);
                                break;
                            case "MoveVelocity":
                                // The velocity is read only to move the reader past that element;
                                // its value is not kept in this object.
                                new Velocity().ReadXml(reader);
                                break;
                            case "HighSpeedMove":
                                HighSpeedMove = bool.Parse(reader.ReadString());
                                break;
                            case "IsRelativeMove":
                                IsRelativeMove = bool.Parse(reader.ReadString());
                                break;
                            case "Spread":
                                Spread = bool.Parse(reader.ReadString());
                                break;
                            case "HomePAxis":
                                HomePAxis = bool.Parse(reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Returns at the closing root tag; child end tags keep the loop going.
                        if (reader.Name == GenericRootElementName)
                            return;
                        break;
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(GetType().Name);

            writer.WriteElementString("CommandType", CommandType.ToString());

            // The position element is left out when no position is set, so a fresh instance
            // reading that XML back keeps a null position.
            if (MovePosition != null)
                XmlUtils.XmlWriteWithTypeInfo(writer, "MovePosition", MovePosition); 

            // Flags are written with bool.ToString as True or False, the text bool.Parse expects
            // in ReadXml.
            writer.WriteElementString("IsRelativeMove", IsRelativeMove.ToString());
            writer.WriteElementString("HighSpeedMove", HighSpeedMove.ToString());
            writer.WriteElementString("Spread", Spread.ToString());
            writer.WriteElementString("HomePAxis", HomePAxis.ToString());
            writer.WriteEndElement();
        }

        #endregion

        #region Methods IAutomationCommandParameters

        public override string ToString()
        {
            // Puts the position on the first line and the flags on a second line; a null position
            // shows as empty text.
            return string.Format("Move {0}," + Environment.NewLine + "home: {1}, high speed: {2}, relative: {3}, spread {4}", MovePosition, HomePAxis, HighSpeedMove, IsRelativeMove, Spread);
        }

        #endregion

        #region Methods IEquatable

        public bool Equals(MoveCommandParameters other)
        {
            // Flags are compared first, so a differing flag returns before the position is looked
            // at; CommandType is not compared.
            if (this.IsRelativeMove != other.IsRelativeMove)
                return false;
            if (this.HighSpeedMove != other.HighSpeedMove)
                return false;
            if (this.Spread != other.Spread)
                return false;
            if (this.HomePAxis != other.HomePAxis)
                return false;

            // Null positions are equal only when both are null; when this position is set,
            // Position.Equals decides against the other position.
            if (this.MovePosition == null && other.MovePosition != null)
                return false;
            if (this.MovePosition != null && this.MovePosition.Equals(other.MovePosition) == false)
                return false;

            return true;
        }
        #endregion

        #endregion

    }
}
