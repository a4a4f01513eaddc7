/*
 * Exposes the tool catalogue's file actions on the controller: four integer triggers for saving or
 * loading to a file or USB, and a busy flag. The constructor registers all five objects as server
 * objects. Parse hands every incoming value to UpdateObject.
 */
using System.Collections.Generic;
using WELRORA.SigmaTek.Base;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
	public class ToolCatalogue : SigmaTekServer
	{
		public SigmaTekObjectInt SaveToFile { get; private set; } = new SigmaTekObjectInt() { ObjectName = "SaveToFile" };
		public SigmaTekObjectInt LoadFromFile { get; private set; } = new SigmaTekObjectInt() { ObjectName = "LoadFromFile" };
		public SigmaTekObjectInt SaveToUsb { get; private set; } = new SigmaTekObjectInt() { ObjectName = "SaveToUsb" };
		public SigmaTekObjectInt LoadFromUsb { get; private set; } = new SigmaTekObjectInt() { ObjectName = "LoadFromUsb" };
		public SigmaTekObjectBoolean FileActionBusy { get; private set; } = new SigmaTekObjectBoolean() { ObjectName = "FileActionBusy" };

		private SigmaTekBasedLeadframeLoader leadframeLoader;

		public ToolCatalogue(SigmaTekBasedLeadframeLoader leadframeLoader)
		{
			this.leadframeLoader = leadframeLoader;
			// The four triggers and FileActionBusy are listed as server objects.
			allServerObjects = new List<SigmaTekObject>() { SaveToFile, LoadFromFile, SaveToUsb, LoadFromUsb, FileActionBusy };
		}

		/// <summary>
		/// The leadframe loader passed to the constructor serves as the connection for each update.
		/// </summary>
		public override void Parse(string format, string variableName, string objectName, uint uiData)
		{
			UpdateObject(leadframeLoader, format, variableName, objectName, uiData);
		}
	}
}
