/*
 * Collects candidate SQL Server data source names on a background task for the select-data-source
 * dialog. Local default and Express services are listed first, then LocalDB instances, then
 * servers found by network enumeration. The constructor starts this and returns at once, so
 * DataSources stays null and Loading stays true until the task finishes.
 */
using System;
using System.Collections.Generic;
using System.Data.Sql;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using MartinCostello.SqlLocalDb;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCDatabase.ViewModels
{
    public class ViewModelSelectDataSource : SimpleINotifyPropertyChangedImplementation
    {
        private bool _loading;
        public bool Loading
        {
            get { return _loading; }
            set { _loading = value; OnPropertyChanged(); }
        }

        private List<string> _dataSources;
        public List<string> DataSources
        {
            get { return _dataSources; }
            set { _dataSources = value; OnPropertyChanged(); }
        }

        private string _selected;
        public string Selected
        {
            get { return _selected; }
            set { _selected = value; OnPropertyChanged(); }
        }

        public ViewModelSelectDataSource()
        {
            LoadDataSources();
        }

        private void LoadDataSources()
        {
            Loading = true;
            var dataSources = new List<string>();
            Task.Run(() =>
            {
                try
                {
                    // Get any installed SQL server
                    ServiceController[] services = ServiceController.GetServices();
                    // The default instance service maps to ".", meaning the local machine.
                    if (services.Any(s => s.ServiceName == "MSSQLSERVER"))
                        dataSources.Add(".");
                    // The Express named instance service maps to ".\SQLEXPRESS".
                    if (services.Any(s => s.ServiceName == "MSSQL$SQLEXPRESS"))
                        dataSources.Add(".\\SQLEXPRESS");

                    // Get any installed LocalDB instances
                    using (var localDBApi = new SqlLocalDbApi())
                    {
                        // When LocalDB is not installed, no LocalDB names are added and
                        // enumeration continues.
                        if (localDBApi.IsLocalDBInstalled())
                        {
                            var instanceNames = localDBApi.GetInstanceNames();
                            foreach (var instanceName in instanceNames)
                            {
                                // For example, instance "MSSQLLocalDB" becomes
                                // "(localdb)\MSSQLLocalDB".
                                dataSources.Add($"(localdb)\\{instanceName}");
                            }
                        }
                    }

                    // Get any other SQL servers
                    System.Data.DataTable instances = SqlDataSourceEnumerator.Instance.GetDataSources();
                    // For example, server "SRV1" with instance "SQL2" gives "SRV1\SQL2", and with
                    // an empty instance just "SRV1".
                    foreach (System.Data.DataRow row in instances.Rows)
                    {
                        string serverName = row[instances.Columns["ServerName"]].ToString();
                        string instanceName = row[instances.Columns["InstanceName"]].ToString();

                        if (string.IsNullOrEmpty(instanceName))
                            dataSources.Add($"{serverName}");
                        else
                            dataSources.Add($"{serverName}\\{instanceName}");
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                finally
                {
                    // Running in finally publishes the names gathered before any exception and
                    // always clears Loading. The list is assigned as one new reference, so a
                    // single change notification carries the whole result.
                    Loading = false;
                    DataSources = dataSources;
                }
            });
        }
    }
}
