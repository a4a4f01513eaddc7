using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Data;
using Alraro.Talranix.SecsLib.Data.Messages;

namespace Alraro.Talranix.SecsLib.CarrierManagement
{
	/// <summary>
	/// Passed to carrier action handlers, which set the acknowledge code and collect errors to
	/// answer the request.
	/// </summary>
	public class CarrierActionEventArgs : EventArgs
	{
		#region Properties
		/// <summary>
		/// Gets the carrier action request.
		/// </summary>
		/// <value>The request.</value>
		public CarrierActionRequest Request { get; private set; }

		/// <summary>
		/// Gets or sets the carrier action acknowledge code.
		/// </summary>
		/// <value>The caack.</value>
		public CarrierActionAcknowledgeCode CAACK { get; set; }

		/// <summary>
		/// Gets the list of errors.
		/// </summary>
		/// <value>The error list.</value>
		public List<ErrorItem> ErrorList { get; private set; }
		#endregion Properties


		#region Contructor
		public CarrierActionEventArgs(CarrierActionRequest req)
		{
			Request = req;
			// Defaults to Denied so a request no handler accepts is refused.
			CAACK = CarrierActionAcknowledgeCode.Denied;
			ErrorList = new List<ErrorItem>();
		}
		#endregion Contructor


		#region Methods
		/// <summary>
		/// Adds the error.
		/// </summary>
		/// <param name="item">The item.</param>
		public void AddError(ErrorItem item)
		{
			ErrorList.Add(item);
		}
		#endregion Methods

	}
}
