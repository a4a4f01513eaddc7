/*
 * Automation step that opens the tester's tweezer. It first calls TesterServices.UnSpread with the
 * active tester and run settings, then has the parent move to the tool stage position, logs the
 * action in the run settings and finally opens the tweezer. All of this runs synchronously, and
 * the returned task is already completed.
 */
using System;
using System.Xml.Serialization;
using System.Threading.Tasks;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses;
using AutomationModel.Services;

namespace AutomationModel.Entries
{
	[Serializable]
	public class OpenTweezerEntry : AutomationEntry
	{
		[XmlIgnore]
		public override string TypeName => Resources.Open_tweezer;

		[XmlIgnore]
		public override bool SupportEditAction => true;

		public OpenTweezerEntry()
		{
			CommandType = (byte)ENAutomationCommandTypes.OpenTweezer;
		}

		public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
		{
			var activetester = GetTester();
			var runsettings = GetActiveRunSettings();

			TesterServices.UnSpread(activetester, runsettings);

			Parent.ToToolStagePosition(false);
			runsettings.LogAutomationMessage = "Open tweezer.";
			activetester.OpenTweezer();

			return Task.CompletedTask;
		}

		public override string ToString()
		{
			return "Open tweezer entry";
		}
    }
}
