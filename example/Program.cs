using System;
using KNmProldBD;

namespace Example
{
    /// <summary>
    /// Does what the COM client does: creates KNmProld, points it at the application server, logs in
    /// and makes a few calls. Usage: Example.exe host port user password
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            KNmProld servidor = new KNmProld();
            servidor.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine("Ingreso rechazado: " + error);
                return 1;
            }
            Console.WriteLine("Datos de ingreso: " + string.Join(", ", (object[])datos));
            Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());

            object respuesta;
            int resultado = servidor.Generic(new object[] { "consulta", 1 }, out respuesta);
            Console.WriteLine("Generic: " + resultado + " -> " + string.Join(", ", (object[])respuesta));

            servidor.Dispose();
            return 0;
        }
    }
}
