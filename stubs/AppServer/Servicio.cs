// Stand-in for the Kactus application server: the service of one session, each answer computed from what it is sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmAumGEBD.ServiceReference;

namespace AppServer
{
    class Servicio : IAppServerService
    {
        readonly Servidor servidor;
        object[] empresa;

        public Servicio(Servidor servidor)
        {
            this.servidor = servidor;
        }

        static string Primero(object[] datos)
        {
            return datos != null && datos.Length > 0 ? datos[0] as string : null;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (servidor.Filas)
            {
                if (!servidor.Filas.ContainsKey(ProviderName))
                    servidor.Filas[ProviderName] = new List<object>();
                servidor.Filas[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (servidor.Filas)
            {
                List<object> filas;
                if (!servidor.Filas.TryGetValue(ProviderName, out filas))
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                var resultado = (Count >= 0 ? filas.Take(Count) : filas).ToArray();
                RecsOut = resultado.Length;
                return resultado;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            lock (servidor.Filas)
                return servidor.Filas.Keys.ToArray<object>();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (servidor.Parametros)
            {
                object parametros;
                servidor.Parametros.TryGetValue(ProviderName, out parametros);
                return parametros;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (servidor.Parametros)
                servidor.Parametros[ProviderName] = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (string.IsNullOrEmpty(Primero(pDataIN)))
            {
                pStError = "Usuario no valido";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0] };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("El codigo de programa esta vacio");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (string.IsNullOrEmpty(Primero(pDataIN)))
            {
                pDataOUT = null;
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            return Procesar(pDataIN, out pDataOUT, out pStError);
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pDataOut = pDataIn;
            pStError = "";
            return 0;
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Procesar(pDataIn, out pDataOut, out pStError);
        }
    }
}
