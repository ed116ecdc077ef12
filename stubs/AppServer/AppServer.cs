// Stand-in for the application server, which can't be had here. It hosts the project's own
// contract over net.tcp under Mono and answers each call from its input and one in-memory SQLite
// database; it rebuilds none of the real server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KBiEdfamBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    class AppServer : IAppServerWcf
    {
        static readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");
        string user;
        string company;

        static void Main(string[] args)
        {
            Db.Open();
            var host = new ServiceHost(typeof(AppServer));
            var endpoint = host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/");
            foreach (var operation in endpoint.Contract.Operations)
                operation.Behaviors.Add(new ObjectArrayFormatter());
            endpoint.Behaviors.Add(new RelatesToInspector());
            host.Open();
            Console.WriteLine("AppServer listening on " + endpoint.Address.Uri);
            Thread.Sleep(Timeout.Infinite);
        }

        void LoggedIn()
        {
            if (user == null)
                throw new FaultException("not logged in");
        }

        /// <summary>Runs sql with args bound in order to its ? placeholders; extra args are left out.</summary>
        static object[] Query(string sql, object[] args, int max)
        {
            lock (Db)
                using (var command = new SqliteCommand(sql, Db))
                {
                    int placeholders = sql.Split('?').Length - 1;
                    for (int i = 0; args != null && i < args.Length && i < placeholders; i++)
                        command.Parameters.Add(new SqliteParameter { Value = args[i] ?? DBNull.Value });
                    var rows = new List<object>();
                    using (var reader = command.ExecuteReader())
                        while ((max < 0 || rows.Count < max) && reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            for (int c = 0; c < row.Length; c++)
                                row[c] = reader.IsDBNull(c) ? null : reader.GetValue(c);
                            rows.Add(row);
                        }
                    return rows.ToArray();
                }
        }

        static object[] Columns(string table)
        {
            lock (Db)
                using (var command = new SqliteCommand("SELECT * FROM \"" + table + "\" LIMIT 0", Db))
                using (var reader = command.ExecuteReader())
                {
                    var names = new object[reader.FieldCount];
                    for (int c = 0; c < names.Length; c++)
                        names[c] = reader.GetName(c);
                    return names;
                }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            pDataOUT = null;
            if (string.IsNullOrEmpty(name))
            {
                pStError = "user required";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn();
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            Console.WriteLine("ActualizarSalidas " + pStCodProg);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            company = Convert.ToString(pDataIN[0]);
            Console.WriteLine("AsignaEmpresa " + company);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            Console.WriteLine("GenerarRMT " + string.Join(",", pDataIN));
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
                pDataOUT[i] = Path.Combine(Environment.CurrentDirectory, Convert.ToString(pArrPrograma[i]));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            var args = new object[pDataIN.Length - 1];
            Array.Copy(pDataIN, 1, args, 0, args.Length);
            try
            {
                pDataOUT = Query((string)pDataIN[0], args, -1);
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            var names = new List<string>();
            foreach (object[] row in Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null, -1))
                names.Add((string)row[0]);
            return string.Join(",", names);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn();
            object[] rows = Query(CommandText == "" ? "SELECT * FROM \"" + ProviderName + "\"" : CommandText, Params, Count);
            RecsOut = rows.Length;
            return rows;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            Query(CommandText, Params as object[], 0);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn();
            var failed = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                if (MaxErrors >= 0 && failed.Count > MaxErrors)
                    break;
                try
                {
                    Query("INSERT INTO \"" + ProviderName + "\" VALUES (" + string.Join(",", Enumerable.Repeat("?", row.Length)) + ")", row, 0);
                }
                catch (SqliteException)
                {
                    failed.Add(row);
                }
            }
            ErrorCount = failed.Count;
            return failed.Count == 0 ? null : failed.ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn();
            return Columns(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn();
            object[] rows = Query("SELECT * FROM \"" + ProviderName + "\" WHERE \"" + Columns(ProviderName)[0] + "\" = ? LIMIT 1", new[] { Row }, 1);
            return rows.Length == 0 ? null : rows[0];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            return Data;
        }
    }
}
