// Stand-in for the application server: one session per client channel. Each reply is computed
// from what the call sends: the session's user and company, the operation and its arguments.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using KNmIcomaBD.ServiceReference;

namespace KNmIcomaWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmIcomaService : IKNmIcomaWCF
    {
        private string user;
        private string company;

        /// <summary>
        /// Joins user, company, operation and arguments (object arrays by their elements) with
        /// "|", prints that line and returns it. Every operation but ProgramLogin needs a login.
        /// </summary>
        private string Reply(string operation, params object[] arguments)
        {
            if (user == null)
                throw new FaultException("Debe iniciar sesion antes de llamar a " + operation);
            var parts = new List<object> { user, company, operation };
            foreach (object argument in arguments)
            {
                if (argument is object[])
                    parts.AddRange((object[])argument);
                else
                    parts.Add(argument);
            }
            string text = string.Join("|", parts);
            Console.WriteLine(text);
            return text;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin|" + (pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] : null));
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pDataOUT = new object[0];
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            OwnerData = Reply("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string text = Reply("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            Params = new object[] { text };
            OwnerData = text;
            return text;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Reply("AS_DataRequest", ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            return Reply("AS_GetProviderNames");
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            OwnerData = Reply("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            OwnerData = Reply("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return OwnerData;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Reply("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            OwnerData = Params;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Reply("Generic", pDataIN) };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Reply("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Reply("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Reply("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua) };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Reply("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Reply("AsignaEmpresa", pDataIN);
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { Reply("EjecutarSQL", pDataIN) };
            pStError = "";
            return 0;
        }
    }
}
