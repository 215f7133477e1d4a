// Does the part of the Delphi client of Kactus that loads KNmAumGEBD.KNmAumGE through COM:
// creates AppServerProxy, connects, signs in, applies rows to a provider and reads them back.
using System;
using System.Linq;
using KNmAumGEBD;
using Midas;

namespace Host
{
    class Program
    {
        /// <summary>
        /// Formats a value for the console and recurses into nested object arrays, so new object[]
        /// { 1, new object[] { "Ana", null } } prints as "[1, [Ana, null]]" and DBNull prints as
        /// "DBNull".
        /// </summary>
        static string Texto(object valor)
        {
            if (valor is object[])
                return "[" + string.Join(", ", ((object[])valor).Select(Texto)) + "]";
            return valor == null ? "null" : valor is DBNull ? "DBNull" : valor.ToString();
        }

        static void Main(string[] args)
        {
            // args[0] is the server address and args[1] the service name, as the tests pass them
            // to Set_Appserver; args[2] is the user, and fewer than three arguments throw before
            // any call is made.
            using (var proxy = new AppServerProxy())
            {
                proxy.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                int login = proxy.ProgramLogin(new object[] { args[2], "clave" }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + Texto(datos) + " '" + error + "'");

                IAppServer appServer = proxy;
                int errores, registros;
                object owner = null, parametros = DBNull.Value;
                // Each row is its own object array, so this Delta carries two rows.
                var filas = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
                Console.WriteLine("AS_ApplyUpdates: " + Texto(appServer.AS_ApplyUpdates("Empleados", filas, -1, out errores, ref owner)) + ", ErrorCount " + errores);
                // A Count of -1 asks for every record; Params and OwnerData are ref parameters, so
                // they need the variables set above.
                var leidas = appServer.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref owner);
                Console.WriteLine("AS_GetRecords: " + Texto(leidas) + ", RecsOut " + registros);

                Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
            }
        }
    }
}
