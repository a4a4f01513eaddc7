/*
 * Edits the equipment configuration that a copy of EqConfig.xml loads into, saves it, and reads
 * the saved file back. Summary flattens the configured alarms, events, reports, variables and
 * commands into one string, so a single equality checks a whole configuration. Each read-back runs
 * in a new AppDomain through ConfigurationReader, because static singleton state is per domain and
 * the current domain still holds the edited instance. Each test uses its own temp file, named with
 * a new GUID, and deletes it in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Alraro.Logger;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Items;
using Xunit;

namespace Alraro.Talranix.SecsLib.Gem.Tests
{
    /// <summary>
    /// GemCC's pages need a display, so this makes their edits the way their handlers do, on the
    /// equipment configuration GemCC loads (its EqConfig.xml), saves it and reads it back.
    /// </summary>
    public class GemCcConfigurationTests
    {
        [Fact]
        public void Alarm_event_report_variable_and_command_are_added_changed_deleted_and_saved()
        {
            // Saving goes to this copy, so the EqConfig.xml beside the test assembly keeps its
            // loaded state for the other tests.
            string file = Path.Combine(Path.GetTempPath(), "gemcc-" + Guid.NewGuid().ToString("N") + ".xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EqConfig.xml"), file);
            try
            {
                EditSaveAndReload(file);
            }
            finally
            {
                File.Delete(file);
                // Its writer thread is a foreground thread.
                LogManager.GetInstance().Dispose();
            }
        }

        private static void EditSaveAndReload(string file)
        {
            // Points the settings at the temp copy before the singleton reads it, and before the
            // later save writes to it.
            Settings.Default["EqConfigFile"] = file;
            EquipmentConfiguration cfg = EquipmentConfiguration.Instance;
            cfg.ReadEqConfig();
            // Checking the loaded state first means the later asserts measure only the edits. Here
            // that is alarm 7, custom event 100 linking report 10, and custom variables 1001 and
            // 2001. The trailing colon shows that START has no parameters.
            Assert.Equal("ALARMS 7:Door open | EVENTS 100:Lot started:10 | REPORTS 10:1001 | VARIABLES 1001:StatusVariable:42,2001:EquipmentConstant:5 | COMMANDS START:OnlineRemote:", Summary(cfg));

            // AlarmForm: add, edit (text and ALID), delete.
            var alarm = new Alarm(uint.Parse("8"), "Low pressure") { Enabled = true };
            cfg.AlarmCollection.Add(alarm);
            alarm.Description = "Pressure low";
            alarm.AlId = Alarm.CreateAlId("9");
            // Removing ALID 7 leaves only the new alarm, which the expected string shows as
            // 9:Pressure low after the edits made to the object once it was in the collection.
            cfg.AlarmCollection.Remove(Alarm.CreateAlId("7"));

            // VariablesForm: add a data variable, edit the status variable; ReportForm: add a
            // report with it, edit, delete the old report; EventForm: add, link, edit, delete.
            var dv = new DataVariable(ushort.Parse("3001"), "Lot id", "", Item.CreateItem("A", "LOT1"), GemVariableItem.CustomVariableItem);
            cfg.VariableCollection.Add(dv);
            // Looks up the status variable by its VID as a UInt4Item. The new value reuses the old
            // item's type descriptor, so 43 keeps the format of 42.
            VariableItem sv = cfg.VariableCollection[new UInt4Item(1001)];
            sv.Name = "Chamber temperature";
            sv.Value = Item.CreateItem(sv.Value.TypeDescriptor, "43");
            var report = new EventReport((uint)ushort.Parse("11"), "Lot report");
            cfg.EventReportCollection.Add(report);
            report.Variables.Add(dv.VId);
            report.Description = "Lot data";
            var ce = new CollectionEvent((UInt32)200, "Lot ended") { Enabled = true };
            cfg.EventCollection.Add(ce);
            ce.EventReports.Add(report.RptId);
            // Re-keys the event from 200 to 201, and the expected string reads 201:Lot
            // finished:11.
            cfg.EventCollection.Update(ce, CollectionEvent.CreateEcId(201u));
            ce.Name = "Lot finished";
            // Only the items added in this test remain in each section after these three removals.
            // Variable 2001 goes, and 1001 stays with its new value.
            cfg.EventCollection.Remove(new UInt4Item(100));
            cfg.EventReportCollection.Remove(new UInt4Item(10));
            cfg.VariableCollection.Remove(new UInt4Item(2001));

            // RemoteCommandForm: add with a parameter, edit, delete.
            var rc = new RemoteCommand("STOP", "Stop") { AllowedState = GemControlState.OnlineLocal };
            cfg.CommandCollection.Add(rc);
            rc.CommandParameter.Add(new RemoteCommandParameter("MODE") { Format = "U1" });
            rc.AllowedState = GemControlState.OnlineRemote;
            cfg.CommandCollection.Remove("START");

            // The first assert checks the in-memory state after saving. The second compares it
            // with what a fresh singleton reads from the same file.
            cfg.SaveEqConfig();
            const string saved = "ALARMS 9:Pressure low | EVENTS 201:Lot finished:11 | REPORTS 11:3001 | VARIABLES 1001:StatusVariable:43,3001:DataVariable:LOT1 | COMMANDS STOP:OnlineRemote:MODE/U1";
            Assert.Equal(saved, Summary(cfg));
            // A new domain holds a new configuration singleton, read from the saved file.
            AppDomain domain = AppDomain.CreateDomain("reload", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                // The reader is created inside the new domain, and only a proxy comes back. Read
                // therefore fills that domain's singleton and returns just the string.
                var reader = (ConfigurationReader)domain.CreateInstanceAndUnwrap(typeof(ConfigurationReader).Assembly.FullName, typeof(ConfigurationReader).FullName);
                Assert.Equal(saved, reader.Read(file));
            }
            finally
            {
                // Unloading drops the other domain's configuration, even when the assert throws.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// The loaded state of EqConfig.xml, shared by the tests that only read.
        /// </summary>
        private const string Loaded = "ALARMS 7:Door open | EVENTS 100:Lot started:10 | REPORTS 10:1001 | VARIABLES 1001:StatusVariable:42,2001:EquipmentConstant:5 | COMMANDS START:OnlineRemote:";

        [Fact]
        public void A_save_that_fails_part_way_keeps_the_saved_configuration()
        {
            string file = Path.Combine(Path.GetTempPath(), "gemcc-" + Guid.NewGuid().ToString("N") + ".xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EqConfig.xml"), file);
            try
            {
                // A variable without a value (as ReadXml leaves one read without it) cannot be written.
                InNewDomain(reader => reader.SaveWithoutValue(file, 1001));
                // Reads in yet another domain, so the expected result is the file's content and
                // not the state left by the failed save.
                Assert.Equal(Loaded, InNewDomain(reader => reader.Read(file)));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Commands_after_an_empty_alarm_collection_are_read()
        {
            string file = Path.Combine(Path.GetTempPath(), "gemcc-" + Guid.NewGuid().ToString("N") + ".xml");
            string xml = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EqConfig.xml"));
            // The end index points past the closing tag, so the whole alarm section, tags
            // included, is replaced by one empty element.
            int start = xml.IndexOf("<AlarmCollection>"), end = xml.IndexOf("</AlarmCollection>") + "</AlarmCollection>".Length;
            File.WriteAllText(file, xml.Substring(0, start) + "<AlarmCollection />" + xml.Substring(end));
            try
            {
                // Only the alarm entry is gone from the expected string, so the events, reports,
                // variables and commands after the empty element must still be read.
                Assert.Equal(Loaded.Replace("7:Door open", ""), InNewDomain(reader => reader.Read(file)));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public async Task A_file_without_the_configuration_element_is_read_to_its_end_and_keeps_the_defaults()
        {
            string file = Path.Combine(Path.GetTempPath(), "gemcc-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, "<?xml version=\"1.0\"?><Configuration><Setting name=\"MDLN\" /></Configuration>");
            try
            {
                // Without the 20-second race, a read that never ended would hang the test run
                // instead of failing this assert.
                var read = Task.Run(() => InNewDomain(reader => reader.Read(file)));
                Assert.True(read == await Task.WhenAny(read, Task.Delay(20000)), "reading did not end");
                // Every section is empty, so nothing was read from a file that has no
                // configuration element.
                Assert.Equal("ALARMS  | EVENTS  | REPORTS  | VARIABLES  | COMMANDS ", await read);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Each call gets a new domain, and so a singleton that has not yet read anything. The
        /// domain is unloaded whether or not the action throws.
        /// </summary>
        private static string InNewDomain(Func<ConfigurationReader, string> action)
        {
            AppDomain domain = AppDomain.CreateDomain("config", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                return action((ConfigurationReader)domain.CreateInstanceAndUnwrap(typeof(ConfigurationReader).Assembly.FullName, typeof(ConfigurationReader).FullName));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// The configured items; the GEM items the library adds itself are left out.
        /// </summary>
        internal static string Summary(EquipmentConfiguration cfg)
        {
            // Events and variables are limited to the custom qualifiers. Variables are ordered by
            // VID, while the other sections follow the collections' Values order.
            return "ALARMS " + string.Join(",", cfg.AlarmCollection.Values.Select(a => a.AlId.Value + ":" + a.Description))
                + " | EVENTS " + string.Join(",", cfg.EventCollection.Values.Where(e => e.Qualifier == GemCollectionEvent.CustomEvent)
                    .Select(e => e.EcId.Value + ":" + e.Name + ":" + string.Join("+", e.EventReports.Select(r => r.Value))))
                + " | REPORTS " + string.Join(",", cfg.EventReportCollection.Values.Select(r => r.RptId.Value + ":" + string.Join("+", r.Variables.Select(v => v.Value))))
                + " | VARIABLES " + string.Join(",", cfg.VariableCollection.Values.Where(v => v.Qualifier == GemVariableItem.CustomVariableItem)
                    .OrderBy(v => v.VId.Value).Select(v => v.VId.Value + ":" + v.GetType().Name + ":" + v.Value.ToString()))
                + " | COMMANDS " + string.Join(",", cfg.CommandCollection.Values.Select(c => c.Name + ":" + c.AllowedState + ":"
                    + string.Join("+", c.CommandParameter.Select(p => p.Name + "/" + p.Format))));
        }
    }

    /// <summary>
    /// Derives from MarshalByRefObject so calls from the test domain run inside the domain that
    /// created it.
    /// </summary>
    public class ConfigurationReader : MarshalByRefObject
    {
        public string Read(string file)
        {
            Settings.Default["EqConfigFile"] = file;
            EquipmentConfiguration.Instance.ReadEqConfig();
            return GemCcConfigurationTests.Summary(EquipmentConfiguration.Instance);
        }

        /// <summary>
        /// Reads the file first, so the save writes that file back with one variable's value
        /// cleared.
        /// </summary>
        public string SaveWithoutValue(string file, uint vid)
        {
            Read(file);
            EquipmentConfiguration.Instance.VariableCollection[new UInt4Item(vid)].Value = null;
            EquipmentConfiguration.Instance.SaveEqConfig();
            return null;
        }
    }
}
