/*
 * Drives KBiEdfam against the application server from AppServerFixture, which xUnit shares across
 * the class. All tests therefore use one server process and its single in-memory database, and
 * tables made in one test stay until a test restarts the server. Most tests log in through
 * LoggedIn, then call a method directly or through the Midas IAppServer interface. They check the
 * results, the out and ref values, and the text of any COMException. Two tests restart the server
 * or shorten the channel's operation timeout to check what calls do after a lost connection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Midas;
using Xunit;

namespace KBiEdfamBD.Tests
{
    /// <summary>Each job of shared/JOBS.md through KBiEdfam, as the desktop client calls it.</summary>
    public class KBiEdfamTests : IClassFixture<AppServerFixture>
    {
        /// <summary>
        /// Expected at the end of the exception text for a Generic call after a restart and for a
        /// timed-out call, and expected to be absent from a failing AS_Execute after a restart.
        /// </summary>
        const string UserMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly AppServerFixture server;

        public KBiEdfamTests(AppServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Each client opens its own server session, and the server keeps the user per session, so
        /// every client must log in before its other calls.
        /// </summary>
        KBiEdfam LoggedIn()
        {
            var client = new KBiEdfam();
            client.Set_Appserver("localhost", server.Port);
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out _, out _));
            return client;
        }

        /// <summary>
        /// The first element is the SQL text and the rest bind in order to its ? placeholders; a
        /// nonzero result or any error text fails the test.
        /// </summary>
        static object[] Sql(KBiEdfam client, params object[] sqlAndArgs)
        {
            Assert.Equal(0, client.EjecutarSQL(sqlAndArgs, out object rows, out string error));
            Assert.Equal("", error);
            return (object[])rows;
        }

        [Fact]
        public void SetAppserver_replaces_the_channel_with_one_to_the_new_host_and_port()
        {
            using var client = new KBiEdfam();
            // Nothing is expected to listen on port 1, so the working login through the second
            // call shows that the first channel was replaced.
            client.Set_Appserver("localhost", "1");
            client.Set_Appserver("localhost", server.Port);
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out _, out _));
        }

        [Fact]
        public void ProgramLogin_returns_the_servers_result_output_and_error()
        {
            using var client = new KBiEdfam();
            client.Set_Appserver("localhost", server.Port);

            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out object data, out string error));
            Assert.Equal(new object[] { "ana" }, data);
            Assert.Equal("", error);

            // An empty user name makes the server answer 1 with its own error text.
            Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out _, out error));
            Assert.Equal("user required", error);
        }

        [Fact]
        public void ProgramLogin_on_a_dropped_connection_returns_0_with_the_message()
        {
            using var client = new KBiEdfam();
            client.Set_Appserver("localhost", "1");
            // The call can't reach any server on port 1, and the test expects this to show only in
            // the outputs, not as a nonzero result or an exception.
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out object data, out string error));
            Assert.Equal(0, data);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void Generic_relays_the_data_and_sends_DBNull_as_one_empty_string()
        {
            using var client = LoggedIn();
            Assert.Equal(2, client.Generic(new object[] { "a", 5 }, out object data));
            Assert.Equal(new object[] { "a", 5 }, data);
            // DBNull as input is expected to reach the server as a one-element array holding an
            // empty string; the server echoes it and returns its length, 1.
            Assert.Equal(1, client.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, data);
        }

        [Fact]
        public void BuscarFechaServidor_returns_the_servers_date()
        {
            using var client = LoggedIn();
            // The server runs on the same machine, so its clock should be within a minute of the
            // local one.
            Assert.True(Math.Abs((client.BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);
        }

        [Fact]
        public void ActualizarSalidas_and_AsignaEmpresa_reach_the_server()
        {
            using var client = LoggedIn();
            // These methods return nothing, so the evidence that they arrived is the line the
            // server prints for each.
            client.ActualizarSalidas("PROG42");
            client.AsignaEmpresa(new object[] { "EMP7" });
            Assert.True(server.WaitForLine("ActualizarSalidas PROG42"));
            Assert.True(server.WaitForLine("AsignaEmpresa EMP7"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_returns_one_answer_per_program()
        {
            using var client = LoggedIn();
            // The server joins each program name to its own working directory, so only the file
            // name can be checked.
            client.BuscarPathProgramaArreglo(new object[] { "a.exe", "b.exe" }, "", "U", "ana", out object data);
            var paths = (object[])data;
            Assert.Equal(2, paths.Length);
            Assert.Equal("b.exe", Path.GetFileName((string)paths[1]));
        }

        [Fact]
        public void GenerarRMT_returns_the_servers_result()
        {
            using var client = LoggedIn();
            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_returns_rows_or_the_error_text()
        {
            using var client = LoggedIn();
            // The single argument binds to the one ?; SQLite returns integers as long, hence 42L,
            // and the NULL column comes back as null.
            var row = (object[])Sql(client, "SELECT ? || 'b', 6*7, NULL", "a")[0];
            Assert.Equal(new object[] { "ab", 42L, null }, row);

            // The server catches the SQLite error and answers 1 with its message rather than a
            // fault.
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT * FROM nowhere" }, out _, out string error));
            Assert.Contains("no such table: nowhere", error);
        }

        [Fact]
        public void The_Midas_calls_relay_providers_records_commands_and_updates()
        {
            using var client = LoggedIn();
            // The same client is used through the Midas interface, whose methods take and return
            // object.
            IAppServer midas = client;
            object owner = "owner";
            // The UNIQUE name column is there so that the later update can be made to fail.
            Sql(client, "CREATE TABLE people (id INTEGER, name TEXT UNIQUE)");
            Assert.Contains("people", ((string)midas.AS_GetProviderNames()).Split(','));

            object args = new object[] { 1, "ana" };
            // The two args bind in order to the two placeholders.
            midas.AS_Execute("people", "INSERT INTO people VALUES (?, ?)", ref args, ref owner);

            // A null answer (no row failed) comes back as DBNull; failed rows come back with their count.
            object delta = new object[] { new object[] { 2, "luis" }, new object[] { 3, "eva" } };
            // The server stops only when failures exceed MaxErrors, so with 0 both inserts run;
            // neither fails here.
            Assert.Equal(DBNull.Value, midas.AS_ApplyUpdates("people", delta, 0, out int errors, ref owner));
            Assert.Equal(0, errors);
            delta = new object[] { new object[] { 4, "ana" } };
            // The name repeats the row inserted by AS_Execute, so the UNIQUE constraint rejects it
            // and the server returns the failed row as given; -1 sets no limit on failures.
            Assert.Equal(delta, midas.AS_ApplyUpdates("people", delta, -1, out errors, ref owner));
            Assert.Equal(1, errors);

            // The server answers with the table's column names in order.
            Assert.Equal(new object[] { "id", "name" }, midas.AS_GetParams("people", ref owner));
            // The server finds the row whose first column, id, equals 3; SQLite gives the id back
            // as long.
            Assert.Equal(new object[] { 3L, "eva" }, midas.AS_RowRequest("people", 3, 0, ref owner));
            // OwnerData is passed by ref through every call and must come back unchanged.
            Assert.Equal("owner", owner);
        }

        [Fact]
        public void AS_GetRecords_sends_null_CommandText_and_scalar_Params_as_the_contract_wants_and_clears_Params()
        {
            using var client = LoggedIn();
            IAppServer midas = client;
            object owner = null;
            Sql(client, "CREATE TABLE numbers (n INTEGER)");
            Sql(client, "INSERT INTO numbers VALUES (1), (2), (3)");

            object args = DBNull.Value;
            // A null CommandText is expected to reach the server as an empty string, which makes
            // it read the whole table; Count 2 keeps two of the three rows.
            var rows = (object[])midas.AS_GetRecords("numbers", 2, out int count, 0, null, ref args, ref owner);
            Assert.Equal(2, count);
            Assert.Equal(new object[] { 1L }, rows[0]);
            Assert.Equal("", args);

            args = 3;
            // A scalar Params is expected to arrive as a one-element array, binding 3 to the
            // single ?; Count -1 sets no row limit.
            rows = (object[])midas.AS_GetRecords("numbers", -1, out count, 0, "SELECT n FROM numbers WHERE n = ?", ref args, ref owner);
            Assert.Equal(new object[] { new object[] { 3L } }, rows);
            Assert.Equal("", args);

            args = new object[] { 1, 2 };
            // An array Params binds in order to both placeholders, so rows 1 and 2 match and count
            // is 2.
            midas.AS_GetRecords("numbers", -1, out count, 0, "SELECT n FROM numbers WHERE n IN (?, ?)", ref args, ref owner);
            Assert.Equal(2, count);
        }

        [Fact]
        public void AS_DataRequest_relays_the_data_and_sends_DBNull_as_one_empty_string()
        {
            using var client = LoggedIn();
            Assert.Equal(new object[] { "x", 1 }, client.AS_DataRequest("p", new object[] { "x", 1 }));
            Assert.Equal(new object[] { "" }, client.AS_DataRequest("p", DBNull.Value));
        }

        [Fact]
        public void A_server_fault_is_a_COMException_with_its_text_and_the_session_goes_on()
        {
            using var client = LoggedIn();
            object args = "", owner = null;
            // SELEC is a syntax error; AS_Execute on the server doesn't catch the SQLite
            // exception, and the service includes exception details in faults, so the text reaches
            // the client.
            var e = Assert.Throws<COMException>(() => client.AS_Execute("p", "SELEC nothing", ref args, ref owner));
            Assert.Contains("syntax error", e.Message);
            Assert.Equal(new object[] { new object[] { 1L } }, Sql(client, "SELECT 1"));
        }

        [Fact]
        public void A_call_before_SetAppserver_is_a_COMException_naming_NullReferenceException()
        {
            // Without Set_Appserver there is no channel, and the test expects the exception's type
            // name at the start of the message.
            var e = Assert.Throws<COMException>(() => new KBiEdfam().Generic(DBNull.Value, out _));
            Assert.StartsWith("System.NullReferenceException", e.Message);
        }

        [Fact]
        public void After_a_dropped_connection_the_retrying_calls_reconnect_and_replay_the_login_and_the_others_fail()
        {
            var clients = new KBiEdfam[9];
            for (int i = 0; i < clients.Length; i++)
                clients[i] = LoggedIn();
            IAppServer[] midas = clients;
            object owner = null, args = "";
            // The restart drops every session and empties the in-memory database.
            server.Stop();
            server.Start();

            // Clients 0 to 6 each make their first call after the restart. Each is expected to
            // succeed, which needs a new connection and a repeated login, since the restarted
            // server knows no user.
            Assert.Equal(new object[] { new object[] { 42L } }, Sql(clients[0], "SELECT 6*7"));
            // The table is created after the restart because the restart emptied the database.
            Sql(clients[0], "CREATE TABLE r (id INTEGER)");
            Assert.Equal(DBNull.Value, midas[1].AS_ApplyUpdates("r", new object[] { new object[] { 1 } }, 0, out _, ref owner));
            // r is the only table in the fresh database, so the provider list is just r.
            Assert.Equal("r", midas[2].AS_GetProviderNames());
            Assert.Equal(new object[] { new object[] { 1L } }, midas[3].AS_GetRecords("r", -1, out _, 0, null, ref args, ref owner));
            Assert.Equal(new object[] { "id" }, midas[4].AS_GetParams("r", ref owner));
            Assert.Equal(new object[] { 1L }, midas[5].AS_RowRequest("r", 1, 0, ref owner));
            Assert.Equal(new object[] { "" }, midas[6].AS_DataRequest("r", DBNull.Value));

            // Clients 7 and 8 call methods that the test expects to fail after the restart instead
            // of reconnecting.
            var e = Assert.Throws<COMException>(() => clients[7].Generic(DBNull.Value, out _));
            Assert.StartsWith("System.ServiceModel.", e.Message);
            Assert.EndsWith(UserMessage, e.Message);
            e = Assert.Throws<COMException>(() => midas[8].AS_Execute("r", "DELETE FROM r", ref args, ref owner));
            Assert.DoesNotContain(UserMessage, e.Message);
        }

        [Fact]
        public void A_timed_out_EjecutarSQL_or_AS_ApplyUpdates_that_the_server_finishes_is_not_sent_again()
        {
            using var client = LoggedIn();
            IAppServer midas = client;
            object owner = null;
            // Each insert into slow counts ten million rows first, which takes the server far longer than 50 ms.
            Sql(client, "CREATE TABLE d (n INTEGER)");
            Sql(client, "INSERT INTO d VALUES (0), (1), (2), (3), (4), (5), (6), (7), (8), (9)");
            Sql(client, "CREATE TABLE slow (id INTEGER)");
            Sql(client, "CREATE TRIGGER count_first AFTER INSERT ON slow BEGIN SELECT count(*) FROM d a, d b, d c, d e, d f, d g, d h; END");

            // Mono's WCF prints this once the server has finished a call whose client is gone. It drops the dead
            // session a moment later, and a reconnect that comes before that is lost, so the test waits for both.
            const string ReplyLost = "Dropped Connection";
            // The count of earlier lost replies lets each wait below look for exactly one more.
            int lost = server.LinesWith(ReplyLost);

            void TimesOutAndLeavesRows(Action call, long rows)
            {
                // 50 ms lets the client give up while the server is still running the trigger.
                TimeOutAfter(client, 50);
                var e = Assert.Throws<COMException>(call);
                Assert.EndsWith(UserMessage, e.Message);
                Assert.True(server.WaitForLine(ReplyLost, ++lost));
                Thread.Sleep(500);
                // Had the client sent the call again after the timeout, the count would be one
                // higher than expected.
                Assert.Equal(new object[] { new object[] { rows } }, Sql(client, "SELECT count(*) FROM slow"));
            }

            TimesOutAndLeavesRows(() => client.EjecutarSQL(new object[] { "INSERT INTO slow VALUES (1)" }, out _, out _), 1L);
            // The first call already left one row, so after this one two are expected.
            TimesOutAndLeavesRows(() => midas.AS_ApplyUpdates("slow", new object[] { new object[] { 2 } }, 0, out _, ref owner), 2L);
        }

        static void TimeOutAfter(KBiEdfam client, int milliseconds)
        {
            // Reads KBiEdfam's non-public instance field com by reflection and treats it as an
            // IContextChannel. This ties the test to that field's name and type.
            var channel = (IContextChannel)typeof(KBiEdfam).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            channel.OperationTimeout = TimeSpan.FromMilliseconds(milliseconds);
        }

        [Fact]
        public void Dispose_closes_the_channel_or_aborts_it_when_faulted()
        {
            var client = LoggedIn();
            client.Dispose();
            var e = Assert.Throws<COMException>(() => client.Generic(DBNull.Value, out _));
            // A call after Dispose is expected to report that the channel was disposed.
            Assert.StartsWith("System.ObjectDisposedException", e.Message);

            var refused = new KBiEdfam();
            refused.Set_Appserver("localhost", "1");
            // The failed connection to port 1 leaves the channel in a state that Dispose is
            // expected to abort rather than close, as the later exception name shows.
            refused.ProgramLogin(new object[] { "ana" }, out _, out _);
            refused.Dispose();
            e = Assert.Throws<COMException>(() => refused.Generic(DBNull.Value, out _));
            Assert.StartsWith("System.ServiceModel.CommunicationObjectAbortedException", e.Message);
        }
    }
}
