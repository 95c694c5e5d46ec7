/*
 * Runs every KNmPreMs call once from the command line. It points the object at the given host and
 * port, logs in, and then sends each job through Llamar. Llamar prints the result, or the
 * COMException, and moves on to the next job. The data for each call is built from the three
 * arguments. Texto turns results, out values and byte packets into printable text.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using KNmPreMsBD;

namespace Example
{
    /// <summary>
    /// Does the COM client's part: creates KNmPreMs as CreateObject("KNmPreMsBD.KNmPreMs") would,
    /// connects, logs in and calls each job once with data made from its arguments.
    /// Arguments: the app server's host, its port and a user.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Fewer than three arguments throw IndexOutOfRangeException before anything connects.
            string host = args[0], puerto = args[1], usuario = args[2];
            // All AS_ calls use this one provider name, so the packet that AS_ApplyUpdates sends
            // is the one AS_GetRecords asks for; user ana gives dspana.
            string proveedor = "dsp" + usuario;
            // owner is passed by ref to every AS_ call, so whatever one call leaves in it goes on
            // to the next; datos takes each out array in turn.
            object owner = usuario, datos;
            int cuenta;

            KNmPreMs app = new KNmPreMs();
            app.Set_Appserver(host, puerto);
            string error;
            int resultado = app.ProgramLogin(new object[] { usuario }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + resultado + " p_txtError: " + error + " p_data_out: " + Texto(datos));

            Llamar("Generic", () => new object[] { app.Generic(new object[] { usuario, host, puerto }, out datos), datos });
            Llamar("BuscarFechaServidor", () => app.BuscarFechaServidor());
            // Void jobs return a marker word so Llamar has something to print.
            Llamar("AsignaEmpresa", () => { app.AsignaEmpresa(new object[] { "EMP-" + usuario }); return "hecho"; });
            Llamar("EjecutarSQL", () => new object[] { app.EjecutarSQL(new object[] { "SELECT nombre FROM usuarios WHERE usuario = :usuario", usuario }, out datos, out error), datos, error });
            Llamar("ActualizarSalidas", () => { app.ActualizarSalidas("PRG-" + usuario); return "hecho"; });
            Llamar("BuscarPathProgramaArreglo", () => { app.BuscarPathProgramaArreglo(new object[] { "PRG-" + usuario }, "/servidor=" + host, "A", usuario, out datos); return datos; });
            Llamar("GenerarRMT", () => app.GenerarRMT(new object[] { usuario, host, puerto }));
            // Array elements are evaluated left to right, so cuenta is read only after
            // AS_ApplyUpdates has set it.
            Llamar("AS_ApplyUpdates", () => new object[] { app.AS_ApplyUpdates(proveedor, Encoding.UTF8.GetBytes("paquete de " + usuario), 0, out cuenta, ref owner), cuenta });
            object parametros = usuario;
            Llamar("AS_GetRecords", () => new object[] { app.AS_GetRecords(proveedor, -1, out cuenta, 0, "", ref parametros, ref owner), cuenta, parametros });
            Llamar("AS_GetProviderNames", () => app.AS_GetProviderNames());
            Llamar("AS_DataRequest", () => app.AS_DataRequest(proveedor, new object[] { usuario, host }));
            parametros = "param-" + usuario;
            Llamar("AS_Execute", () => { app.AS_Execute(proveedor, "", ref parametros, ref owner); return "hecho"; });
            Llamar("AS_GetParams", () => app.AS_GetParams(proveedor, ref owner));
            Llamar("AS_RowRequest", () => app.AS_RowRequest(proveedor, Encoding.UTF8.GetBytes("fila de " + usuario), 0, ref owner));
            app.Dispose();
        }

        /// <summary>
        /// A COMException is what the COM client would get: print it and go on with the next call.
        /// </summary>
        private static void Llamar(string operacion, Func<object> llamada)
        {
            // Only COMException is caught; any other exception ends the program.
            try
            {
                Console.WriteLine(operacion + ": " + Texto(llamada()));
            }
            catch (COMException ex)
            {
                Console.WriteLine(operacion + ": COMException " + ex.Message);
            }
        }

        private static string Texto(object valor)
        {
            if (valor is byte[]) return Encoding.UTF8.GetString((byte[])valor);
            if (valor is object[]) return "[" + string.Join(", ", Array.ConvertAll((object[])valor, Texto)) + "]";
            return valor == null ? "(null)" : valor.ToString();
        }
    }
}
