using System;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
	/// <summary>
	/// Multi-Block Inquire (S6, F38) is substituted by Multi-Block Grant (S6, F40). This feature grants the ability to
	/// send large blocks of data to and from an equipment and the host in a flexible manner. A message grant must be
	/// received before message blocks will be accepted.
	/// </summary>
	[Serializable]
	[Metadata(F = 40,Mnemonic = "DRA",Direction = MessageAllowedDirection.EquipmentToHostOnly,HeaderOnly = false)]
	public sealed class MultiBlockGrantMessage : EquipmentControlAndDiagnosticsMessage
	{
		#region Constructors

		internal MultiBlockGrantMessage(
			Item item,
			MessageDirection direction)
			: base(item,direction)
		{
		}

		#endregion

		#region Overrides

		protected override void PerformAssertion()
		{
			base.PerformAssertion();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Granted message block capacity.
		/// </summary>
		public BinaryItem Grant
		{
			// The whole message body is the grant item, not an element of a list. The cast throws
			// InvalidCastException if the body holds any other item type.
			get { return (BinaryItem)Item; }
		}

		#endregion

		#region Statics

		public static MultiBlockGrantMessage Create(
			BinaryItem grant)
		{
			// Direction is always equipment-to-host here, whichever side builds the message. This
			// matches the EquipmentToHostOnly metadata.
			return new MultiBlockGrantMessage(
				grant,
				MessageDirection.EquipmentToHost
				);
		}

		#endregion
	}
}
