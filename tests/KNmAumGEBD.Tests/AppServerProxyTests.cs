/*
 * Drives AppServerProxy end to end against an in-process Servidor. xUnit builds a new instance for
 * each test, so each test gets its own server on a free port and a proxy pointed at it, and
 * Dispose tears both down. The helpers wrap the IAppServer calls and capture the console, which is
 * where the server writes one line per call. A slow console writer makes the server miss a
 * one-second timeout on purpose. The tests cover routing after Set_Appserver, how values, null and
 * DBNull cross, server faults surfacing as COMException, and what happens after the server drops
 * or the proxy is disposed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServer;
using KNmAumGEBD;
using Midas;
using Xunit;

namespace KNmAumGEBD.Tests
{
    public class AppServerProxyTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Puerto then reports. The field is not
        /// readonly because the reconnect test replaces the server on the same port.
        /// </summary>
        Servidor servidor = new Servidor(0);
        readonly AppServerProxy proxy = new AppServerProxy();
        IAppServer appServer => proxy;
        /// <summary>
        /// Shared ref argument for OwnerData in every IAppServer call; it starts null.
        /// </summary>
        object owner;
        object datos;
        string error;

        public AppServerProxyTests()
        {
            proxy.Set_Appserver("localhost:" + servidor.Puerto, "KNmAumGEWCF");
        }

        public void Dispose()
        {
            proxy.Dispose();
            servidor.Dispose();
        }

        /// <summary>
        /// filas becomes the Delta, one element per row. Callers cast a lone row to object so it is
        /// not taken as the params array itself: Aplicar("Cargos", (object)new object[] { "Jefe" })
        /// sends [[Jefe]], while leaving out the cast would send [Jefe]. Any ErrorCount other than
        /// 0 fails the test.
        /// </summary>
        object Aplicar(string proveedor, params object[] filas)
        {
            int errores;
            var resultado = appServer.AS_ApplyUpdates(proveedor, filas, -1, out errores, ref owner);
            Assert.Equal(0, errores);
            return resultado;
        }

        /// <summary>
        /// parametros is taken by value, so whatever the call writes back into Params is lost here;
        /// the test that checks Params calls AS_GetRecords directly.
        /// </summary>
        object Leer(string proveedor, int cuantos, object parametros, out int registros)
        {
            return appServer.AS_GetRecords(proveedor, cuantos, out registros, 0, null, ref parametros, ref owner);
        }

        /// <summary>
        /// Console.Out is process-wide, so lines the server threads print during accion land in
        /// salida too. The old writer comes back in finally even when accion throws, as it does
        /// under Assert.Throws. Passing a writer such as Demora replaces the default StringWriter.
        /// </summary>
        static string Salida(Action accion, StringWriter salida = null)
        {
            var anterior = Console.Out;
            salida = salida ?? new StringWriter();
            Console.SetOut(salida);
            try
            {
                accion();
            }
            finally
            {
                Console.SetOut(anterior);
            }
            return salida.ToString();
        }

        /// <summary>
        /// Sleeps two seconds after writing any line that starts with Llamada. The server prints
        /// its call line before invoking the operation, so the reply arrives late. Only
        /// WriteLine(string) is overridden, and Llamada must be set before the first such line.
        /// </summary>
        class Demora : StringWriter
        {
            public string Llamada;

            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                if (value.StartsWith(Llamada))
                    Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Signs in, then uses reflection to cut the OperationTimeout of the proxy's private field
        /// com to one second. Only accion runs under Demora, so the sign-in is not delayed, and the
        /// two-second delay on the named call must surface as a COMException with the timeout text.
        /// </summary>
        void SinReenvioTrasTiempoAgotado(string llamada, Action accion)
        {
            proxy.ProgramLogin(new object[] { "juan", "clave" }, out datos, out error);
            ((IContextChannel)typeof(AppServerProxy).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy)).OperationTimeout = TimeSpan.FromSeconds(1);
            Salida(() => Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(accion).Message), new Demora { Llamada = llamada });
        }

        [Fact]
        public void SetAppserverSendsLaterCallsToTheServerNamed()
        {
            // The row goes to the first server. A second server has no providers, and switching
            // back finds Clientes again, so each call goes to whichever server was named last.
            Aplicar("Clientes", (object)new object[] { 1 });
            using (var otro = new Servidor(0))
            {
                proxy.Set_Appserver("localhost:" + otro.Puerto, "KNmAumGEWCF");
                Assert.Empty((object[])appServer.AS_GetProviderNames());
            }
            proxy.Set_Appserver("localhost:" + servidor.Puerto, "KNmAumGEWCF");
            Assert.Equal(new object[] { "Clientes" }, appServer.AS_GetProviderNames());
        }

        [Fact]
        public void ProgramLoginReturnsTheServersAnswer()
        {
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "juan", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "juan" }, datos);
            Assert.Equal("", error);

            // An empty user name makes the server answer 1, and its error text reaches the caller
            // unchanged.
            Assert.Equal(1, proxy.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
            Assert.Equal("Usuario no valido", error);
        }

        [Fact]
        public void GetRecordsReturnsRowsAndAcceptsAnyParams()
        {
            Aplicar("Empleados", new object[] { 1, "Ana" }, new object[] { 2, "Luis" }, new object[] { 3, "Eva" });
            int registros;
            // Of three rows, a Count of 2 returns the first two in order, and RecsOut reports 2.
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, Leer("Empleados", 2, DBNull.Value, out registros));
            Assert.Equal(2, registros);

            // A plain string as Params is accepted, and the ref argument comes back as an empty
            // string.
            object parametros = "solo";
            Assert.Equal(3, ((object[])appServer.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref owner)).Length);
            Assert.Equal(3, registros);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void ApplyUpdatesSendsRowsAndGivesDBNullForNull()
        {
            // The server's null result for AS_ApplyUpdates reaches the caller as DBNull.Value.
            Assert.Equal(DBNull.Value, Aplicar("Cargos", (object)new object[] { "Jefe" }));
            int registros;
            Assert.Equal(new object[] { new object[] { "Jefe" } }, Leer("Cargos", -1, new object[] { "p" }, out registros));

            SinReenvioTrasTiempoAgotado("AS_ApplyUpdates(", () => Aplicar("Cargos", (object)new object[] { "Socio" }));
        }

        [Fact]
        public void ProviderRequestsCrossIntact()
        {
            Aplicar("Empleados", (object)new object[] { 1 });
            Assert.Equal(new object[] { "Empleados" }, appServer.AS_GetProviderNames());

            object parametros = new object[] { "CODIGO", 7 };
            appServer.AS_Execute("Empleados", "UPDATE", ref parametros, ref owner);
            Assert.Equal(new object[] { "CODIGO", 7 }, appServer.AS_GetParams("Empleados", ref owner));
            // Unlike the DBNull above, a provider with no stored params gives null here.
            Assert.Null(appServer.AS_GetParams("Otro", ref owner));

            Assert.Equal(new object[] { 1, "Ana" }, appServer.AS_RowRequest("Empleados", new object[] { 1, "Ana" }, 1, ref owner));
            Assert.Equal(new object[] { "x", 2 }, appServer.AS_DataRequest("Empleados", new object[] { "x", 2 }));
            // A DBNull Data comes back as a one-element array holding an empty string.
            Assert.Equal(new object[] { "" }, appServer.AS_DataRequest("Empleados", DBNull.Value));
        }

        [Fact]
        public void KactusCallsReturnResultDataAndError()
        {
            var entrada = new object[] { "SELECT 1", 5 };
            Assert.Equal(0, proxy.Generic(entrada, out datos));
            Assert.Equal(entrada, datos);
            // Generic turns a DBNull input into [""], the same as AS_DataRequest.
            Assert.Equal(0, proxy.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);

            Assert.Equal(0, proxy.EjecutarSQL(entrada, out datos, out error));
            Assert.Equal(entrada, datos);
            // An empty first element is refused with result 1 and the server's message, without
            // reaching Procesar.
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Equal("La sentencia SQL esta vacia", error);

            Assert.Equal(0, proxy.Procesar(entrada, out datos, out error));
            Assert.Equal(entrada, datos);
            Assert.Equal(0, proxy.Progreso(entrada, out datos, out error));
            Assert.Equal(entrada, datos);
            Assert.Equal("", error);
            SinReenvioTrasTiempoAgotado("EjecutarSQL(", () => proxy.EjecutarSQL(entrada, out datos, out error));
        }

        [Fact]
        public void ProgramServicesReachTheServer()
        {
            // The server runs on the same machine, so its clock must lie within a minute of the
            // test's.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            proxy.BuscarPathProgramaArreglo(new object[] { "KNM001" }, "", "U", "juan", out datos);
            Assert.Equal(new object[] { "KNM001" }, datos);
            Assert.Equal(0, proxy.GenerarRMT(new object[] { 2026 }));
            // Neither call returns anything, so the server's console line, with arrays shown in
            // brackets, is the only proof that each call arrived with its argument.
            var salida = Salida(() =>
            {
                proxy.ActualizarSalidas("KNM001");
                proxy.AsignaEmpresa(new object[] { "EMP01" });
            });
            Assert.Contains("ActualizarSalidas(pStCodProg=KNM001)", salida);
            Assert.Contains("AsignaEmpresa(pDataIN=[EMP01])", salida);
        }

        [Fact]
        public void ServerFaultsComeBackAsCOMException()
        {
            int registros;
            // The text of the server's FaultException becomes the COMException message unchanged.
            Assert.Equal("Proveedor desconocido: Nadie", Assert.Throws<COMException>(() => Leer("Nadie", -1, DBNull.Value, out registros)).Message);
            Assert.Equal("El codigo de programa esta vacio", Assert.Throws<COMException>(() => proxy.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void ReconnectingMemberSignsInAgainAfterTheSessionDrops()
        {
            // Signs in as juan, then restarts the server on the same port, which drops the proxy's
            // session and empties the stored rows. A second proxy stores one row on the new
            // server.
            proxy.ProgramLogin(new object[] { "juan", "clave" }, out datos, out error);
            int puerto = servidor.Puerto;
            servidor.Dispose();
            servidor = new Servidor(puerto);
            using (var otro = new AppServerProxy())
            {
                otro.Set_Appserver("localhost:" + puerto, "KNmAumGEWCF");
                ((IAppServer)otro).AS_ApplyUpdates("Empleados", new object[] { new object[] { 1 } }, -1, out _, ref owner);
            }

            object filas = null;
            int registros = 0;
            // The captured output shows that the proxy replayed the earlier sign-in, [juan,
            // clave], on its own before reading. It also reads the row the other proxy stored.
            var salida = Salida(() => filas = Leer("Empleados", -1, DBNull.Value, out registros));
            Assert.Contains("ProgramLogin(pDataIN=[juan, clave])", salida);
            Assert.Equal(new object[] { new object[] { 1 } }, filas);
            Assert.Equal(1, registros);
        }

        [Fact]
        public void MembersThatDoNotReconnectReportTheDrop()
        {
            servidor.Dispose();
            // With the server gone, Generic throws a COMException carrying the timeout text.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => proxy.Generic(new object[] { 1 }, out datos)).Message);
            // ProgramLogin and Procesar do not throw on the dropped server: each returns 0 and
            // reports the failure only through a non-empty error.
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "juan", "clave" }, out datos, out error));
            Assert.NotEmpty(error);
            Assert.Equal(0, proxy.Procesar(new object[] { 1 }, out datos, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void DisposeClosesOrAbortsTheChannel()
        {
            proxy.Dispose();
            // A call after Dispose fails as a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => proxy.GenerarRMT(new object[] { 1 })).Message);

            // Set_Appserver makes the disposed proxy usable again. After the server stops, a call
            // throws, and disposing the proxy again must still succeed, followed by a third
            // Dispose from the fixture.
            proxy.Set_Appserver("localhost:" + servidor.Puerto, "KNmAumGEWCF");
            servidor.Dispose();
            Assert.Throws<COMException>(() => proxy.Generic(new object[] { 1 }, out datos));
            proxy.Dispose();
        }
    }
}
