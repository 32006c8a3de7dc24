// Plays the desktop COM client: Client.exe host port user
using System;
using KNmPiangBD;

namespace Client
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (KNmPiang componente = new KNmPiang())
            {
                // Points the component at the app server given as host and port. The third
                // argument is then sent as the only item of the login.
                componente.Set_Appserver(args[0], args[1]);
                Object salida;
                String error;
                Int32 ingreso = componente.ProgramLogin(new Object[] { args[2] }, out salida, out error);
                // A result of 1 means the login failed and error holds the reason. Otherwise the
                // output array is printed comma-joined.
                Console.WriteLine("ProgramLogin: " + ingreso + " " + (ingreso == 1 ? error : String.Join(",", (Object[])salida)));
                if (ingreso == 1)
                    return 1;

                componente.AsignaEmpresa(new Object[] { "01" });
                Int32 errores;
                Object propietario = null;
                componente.AS_ApplyUpdates("ejemplo", "registro uno", -1, out errores, ref propietario);
                componente.AS_ApplyUpdates("ejemplo", "registro dos", -1, out errores, ref propietario);
                Int32 leidos;
                Object parametros = DBNull.Value;
                Object registros = componente.AS_GetRecords("ejemplo", -1, out leidos, 0, "", ref parametros, ref propietario);
                Console.WriteLine("AS_GetRecords (" + leidos + "):\n" + registros);
                Console.WriteLine("BuscarFechaServidor: " + componente.BuscarFechaServidor());
            }
            return 0;
        }
    }
}
