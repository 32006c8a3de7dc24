using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmPiangBD;
using KNmPiangBD.ServiceReference;
using Xunit;

namespace KNmPiangBD.Tests
{
    /// <summary>The stand-in's service hosted on a free localhost port, and a component logged in to it.</summary>
    public sealed class Conexion : IDisposable
    {
        public readonly KNmPiang Componente = new KNmPiang();
        private readonly int puerto;
        private ServiceHost host;

        public Conexion(string usuario = "ana")
        {
            // Binding to port 0 lets the system pick an unused port. The listener is stopped at
            // once so the service host can take that same port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Abrir();
            Componente.Set_Appserver("localhost", puerto.ToString());
            object salida;
            string error;
            // A null user leaves the component without a login, for tests of the not-logged-in
            // path. An empty user still logs in and gets the server's refusal.
            if (usuario != null)
                Componente.ProgramLogin(new object[] { usuario }, out salida, out error);
        }

        private void Abrir()
        {
            host = new ServiceHost(typeof(KNmPiangService));
            // The path is the contract type name, matching the address form that ServiceWrapper
            // builds from host, port and contract type.
            host.AddServiceEndpoint(typeof(IKNmPiangWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/IKNmPiangWCF");
            host.Open();
        }

        /// <summary>Ends every session on the server, as an app server restart does.</summary>
        public void Reiniciar()
        {
            // Closing the host ends every session, so the per-session user and company are lost.
            // The static provider records and batches stay.
            host.Close();
            Abrir();
        }

        public void Dispose()
        {
            Componente.Dispose();
            host.Close();
        }
    }

    public class CallTests
    {
        private static void Agregar(KNmPiang c, string proveedor, params string[] registros)
        {
            object propietario = null;
            int errores;
            foreach (string registro in registros)
            {
                Assert.Equal(DBNull.Value, c.AS_ApplyUpdates(proveedor, registro, -1, out errores, ref propietario));
                Assert.Equal(0, errores);
            }
        }

        private static object Leer(KNmPiang c, string proveedor, int cuantos, out int leidos)
        {
            object parametros = new object[] { "p" }, propietario = null;
            object registros = c.AS_GetRecords(proveedor, cuantos, out leidos, 0, "", ref parametros, ref propietario);
            Assert.Equal("", parametros);
            return registros;
        }

        [Fact]
        public void ProgramLoginReturnsTheServersOutputOrItsError()
        {
            using (Conexion s = new Conexion(null))
            {
                object salida;
                string error;
                // With no login yet, an empty user name is refused with code 1 and the server's
                // text in error.
                Assert.Equal(1, s.Componente.ProgramLogin(new object[] { "" }, out salida, out error));
                Assert.Equal("Usuario vacío", error);
                Assert.Equal(0, s.Componente.ProgramLogin(new object[] { "ana" }, out salida, out error));
                Assert.Equal(new object[] { "ana" }, salida);
            }
        }

        [Fact]
        public void ApplyUpdatesReachesTheProvider()
        {
            using (Conexion s = new Conexion())
            {
                Agregar(s.Componente, "aplicar", "uno");
                int leidos;
                Assert.Equal("uno", Leer(s.Componente, "aplicar", -1, out leidos));
            }
        }

        [Fact]
        public void GetRecordsReadsAtMostCountRecords()
        {
            using (Conexion s = new Conexion())
            {
                Agregar(s.Componente, "leer", "uno", "dos", "tres");
                int leidos;
                // Count 2 takes the first two of the three records in insertion order, joined with
                // a newline, and leidos reports 2.
                Assert.Equal("uno\ndos", Leer(s.Componente, "leer", 2, out leidos));
                Assert.Equal(2, leidos);
            }
        }

        [Fact]
        public void GetProviderNamesListsTheProviders()
        {
            using (Conexion s = new Conexion())
            {
                Agregar(s.Componente, "nombres-b", "uno");
                Agregar(s.Componente, "nombres-a", "dos");
                string nombres = (string)s.Componente.AS_GetProviderNames();
                // Contains is used rather than Equal because other tests' providers also appear in
                // the list. Ordinal sorting puts nombres-a before nombres-b although b was added
                // first.
                Assert.Contains("nombres-a,nombres-b", nombres);
            }
        }

        [Fact]
        public void GetParamsCountsTheRecords()
        {
            using (Conexion s = new Conexion())
            {
                Agregar(s.Componente, "parametros", "uno", "dos");
                object propietario = null;
                Assert.Equal(2, s.Componente.AS_GetParams("parametros", ref propietario));
            }
        }

        [Fact]
        public void RowRequestReturnsTheRow()
        {
            using (Conexion s = new Conexion())
            {
                Agregar(s.Componente, "filas", "uno", "dos");
                object propietario = null;
                // Rows are numbered from 0, so row 1 is the second record added.
                Assert.Equal("dos", s.Componente.AS_RowRequest("filas", 1, 0, ref propietario));
            }
        }

        [Fact]
        public void ExecuteReturnsParamsAndOwnerDataAsTheServerSetThem()
        {
            using (Conexion s = new Conexion())
            {
                Agregar(s.Componente, "borrar", "uno", "dos", "nueve");
                object parametros = null, propietario = "dueño";
                s.Componente.AS_Execute("borrar", "u", ref parametros, ref propietario);
                Assert.Equal(2, parametros);
                Assert.Equal("dueño", propietario);
                int leidos;
                Assert.Equal("dos", Leer(s.Componente, "borrar", -1, out leidos));
            }
        }

        [Fact]
        public void DataRequestSendsTheDataOrOneEmptyItemForDBNull()
        {
            using (Conexion s = new Conexion())
            {
                Assert.Equal("a,b", s.Componente.AS_DataRequest("x", new object[] { "a", "b" }));
                Assert.Equal("", s.Componente.AS_DataRequest("x", DBNull.Value));
            }
        }

        [Fact]
        public void GenericSendsTheItemsOrOneEmptyItemForDBNull()
        {
            using (Conexion s = new Conexion())
            {
                object salida;
                Assert.Equal(2, s.Componente.Generic(new object[] { "a", 5 }, out salida));
                Assert.Equal(new object[] { "a", 5 }, salida);
                // Generic echoes its input, so DBNull sent as one empty item shows up as count 1
                // and an array holding one empty string.
                Assert.Equal(1, s.Componente.Generic(DBNull.Value, out salida));
                Assert.Equal(new object[] { "" }, salida);
            }
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServersDate()
        {
            using (Conexion s = new Conexion())
                Assert.True(Math.Abs((s.Componente.BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);
        }

        [Fact]
        public void ActualizarSalidasReachesTheServer()
        {
            using (Conexion s = new Conexion())
            {
                s.Componente.ActualizarSalidas("NM001");
                // An empty program code makes the server fault, and that fault's text is expected
                // as the COMException message.
                Assert.Equal("Código de programa vacío", Assert.Throws<COMException>(() => s.Componente.ActualizarSalidas("")).Message);
            }
        }

        [Fact]
        public void BuscarPathProgramaArregloReturnsThePaths()
        {
            using (Conexion s = new Conexion())
            {
                object salida;
                s.Componente.BuscarPathProgramaArreglo(new object[] { "a", "b" }, "-x", "U", "ana", out salida);
                Assert.Equal(new object[] { "a.exe -x", "b.exe -x" }, salida);
            }
        }

        [Fact]
        public void GenerarRMTReturnsTheServersCount()
        {
            using (Conexion s = new Conexion())
                Assert.Equal(3, s.Componente.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresaSetsTheCompanyThatEjecutarSQLRunsFor()
        {
            using (Conexion s = new Conexion())
            {
                // The company is kept per server session, and EjecutarSQL returns it as the first
                // output item, ahead of the statement.
                s.Componente.AsignaEmpresa(new object[] { "07" });
                object salida;
                string error;
                Assert.Equal(0, s.Componente.EjecutarSQL(new object[] { "select 1" }, out salida, out error));
                Assert.Equal("07", ((object[])salida)[0]);
            }
        }

        [Fact]
        public void EjecutarSQLReturnsTheResultOrItsError()
        {
            using (Conexion s = new Conexion())
            {
                object salida;
                string error;
                Assert.Equal(0, s.Componente.EjecutarSQL(new object[] { "select 1" }, out salida, out error));
                Assert.Equal(new object[] { "", "select 1" }, salida);
                Assert.Equal(1, s.Componente.EjecutarSQL(new object[] { "" }, out salida, out error));
                Assert.Equal("Sentencia vacía", error);
            }
        }

        [Fact]
        public void ProcesarStartsABatch()
        {
            using (Conexion s = new Conexion())
            {
                object salida;
                string error;
                Assert.Equal(0, s.Componente.Procesar(new object[] { "a", "b" }, out salida, out error));
                // The batch number is the list count after adding. Batches live in a static list
                // shared across tests, so the number is only known to be positive.
                Assert.True((int)((object[])salida)[0] > 0);
            }
        }

        [Fact]
        public void ProgresoReportsTheBatchOrItsError()
        {
            using (Conexion s = new Conexion())
            {
                object salida;
                string error;
                s.Componente.Procesar(new object[] { "a", "b", "c" }, out salida, out error);
                object lote = ((object[])salida)[0];
                Assert.Equal(0, s.Componente.Progreso(new object[] { lote }, out salida, out error));
                // Batch numbers start at 1 and index the list at lote - 1, where the item count 3
                // was stored.
                Assert.Equal(new object[] { lote, 3 }, salida);
                // -1 is below 1, so the server answers with code 1 and its error text instead of
                // faulting.
                Assert.Equal(1, s.Componente.Progreso(new object[] { -1 }, out salida, out error));
                Assert.Equal("Lote desconocido: -1", error);
            }
        }

        [Fact]
        public void ALostSessionIsReopenedByLoggingInAgain()
        {
            using (Conexion s = new Conexion())
            {
                Agregar(s.Componente, "perdida", "uno");
                // The private channel field is read by reflection so the test can check later that
                // the lost channel was shut.
                IClientChannel perdido = (IClientChannel)typeof(KNmPiang).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s.Componente);
                s.Reiniciar();
                int leidos;
                // The restart left the server session without a user. The read is still expected
                // to find uno, because records survive in the static dictionary and the component
                // logs in again.
                Assert.Equal("uno", Leer(s.Componente, "perdida", -1, out leidos));
                Assert.Equal(1, leidos);
                Assert.Equal(CommunicationState.Closed, perdido.State);
            }
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Conexion s = new Conexion();
            s.Dispose();
            // Dispose also closed the host, so nothing could answer. The test checks only that the
            // message mentions Disposed.
            Assert.Contains("Disposed", Assert.Throws<COMException>(() => s.Componente.BuscarFechaServidor()).Message);
        }
    }

    public class ErrorPathTests
    {
        [Fact]
        public void ServiceFaultsReachTheCallerWithTheirMessage()
        {
            using (Conexion s = new Conexion(null))
            {
                Assert.Equal("Sesión sin ingreso", Assert.Throws<COMException>(() => s.Componente.BuscarFechaServidor()).Message);
                object salida;
                string error;
                s.Componente.ProgramLogin(new object[] { "ana" }, out salida, out error);
                object propietario = null;
                int errores;
                s.Componente.AS_ApplyUpdates("fila", "uno", -1, out errores, ref propietario);
                // The provider holds one record, so row 1 is out of range and the fault message
                // carries the row number.
                Assert.Equal("Fila fuera de rango: 1", Assert.Throws<COMException>(() => s.Componente.AS_RowRequest("fila", 1, 0, ref propietario)).Message);
            }
        }

        [Fact]
        public void ANonArrayInputReportsTheExceptionTypeWithoutAServer()
        {
            // Set_Appserver is never called, so these failures come from the input alone, with no
            // server involved.
            KNmPiang componente = new KNmPiang();
            // A string where an array is expected is reported with the exception type name at the
            // start of the message.
            Assert.StartsWith("System.InvalidCastException", Assert.Throws<COMException>(() => componente.GenerarRMT("x")).Message);
            object salida;
            string error;
            // ProgramLogin also rejects the string, but its message is expected not to name the
            // cast exception.
            Assert.DoesNotContain("InvalidCastException", Assert.Throws<COMException>(() => componente.ProgramLogin("x", out salida, out error)).Message);
        }

        [Fact]
        public void GetRecordsWrapsDBNullSingleValuesAndNullCommandText()
        {
            using (Conexion s = new Conexion())
            {
                object propietario = null;
                int errores, leidos;
                s.Componente.AS_ApplyUpdates("formas", "uno", -1, out errores, ref propietario);
                foreach (object entrada in new object[] { DBNull.Value, 5 })
                {
                    object parametros = entrada;
                    Assert.Equal("uno", s.Componente.AS_GetRecords("formas", -1, out leidos, 0, null, ref parametros, ref propietario));
                    Assert.Equal("", parametros);
                }
            }
        }

        [Fact]
        public void AReplayedLoginThatFailsThrowsItsErrorText()
        {
            // An empty user makes the first login fail, so the component holds a login that the
            // server refuses.
            using (Conexion s = new Conexion(""))
            {
                s.Reiniciar();
                object salida;
                string error;
                // After the restart the component is expected to replay that login and throw its
                // refusal text as the COMException message.
                Assert.Equal("Usuario vacío", Assert.Throws<COMException>(() => s.Componente.Progreso(new object[] { 1 }, out salida, out error)).Message);
            }
        }

        /// <summary>
        /// Each call gets a fresh, logged-in connection whose server is restarted first, so the
        /// call meets a lost session.
        /// </summary>
        private static void TrasReiniciar(Action<KNmPiang> llamada)
        {
            using (Conexion s = new Conexion())
            {
                s.Reiniciar();
                llamada(s.Componente);
            }
        }

        [Fact]
        public void CallsThatDoNotRetryReportALostSession()
        {
            TrasReiniciar(c =>
            {
                object salida;
                string error;
                // ProgramLogin is expected to return 0, with salida set to 0 and a non-empty error
                // text, instead of logging in anew.
                Assert.Equal(0, c.ProgramLogin(new object[] { "ana" }, out salida, out error));
                Assert.Equal(0, salida);
                Assert.NotEmpty(error);
            });
            TrasReiniciar(c =>
            {
                object salida;
                string error;
                // Procesar reports the lost session the same way, through its out values.
                Assert.Equal(0, c.Procesar(new object[] { "a" }, out salida, out error));
                Assert.Equal(0, salida);
                Assert.NotEmpty(error);
            });
            TrasReiniciar(c =>
            {
                object parametros = null, propietario = null;
                // AS_Execute has no error out-parameter, so the lost session is expected as a
                // COMException.
                Assert.Throws<COMException>(() => c.AS_Execute("x", "", ref parametros, ref propietario));
            });
            TrasReiniciar(c =>
            {
                object salida;
                // Generic's message is expected to end with the request to log in again.
                Assert.EndsWith("por favor ingrese nuevamente", Assert.Throws<COMException>(() => c.Generic(DBNull.Value, out salida)).Message);
            });
        }
    }
}
