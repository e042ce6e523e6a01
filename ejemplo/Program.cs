// Plays the desktop client's part: logs in on the application server, optionally runs one SQL
// statement, and shows the server's date.
// Use: dotnet run --project ejemplo -- HOST PORT USER PASSWORD [SQL]
using System;
using System.Runtime.InteropServices;
using KNmIccorBD;

static string Texto(object valor) => valor is object[] arreglo ? string.Join(" | ", arreglo) : Convert.ToString(valor);

var iccor = new KNmIccor();
try
{
    iccor.Set_Appserver(args[0], args[1]);
    if (iccor.ProgramLogin(new object[] { args[2], args[3] }, out var datos, out var error) == 0)
    {
        Console.WriteLine("Sesión iniciada: " + Texto(datos));
    }
    else
    {
        Console.WriteLine("Error: " + error);
    }
    if (args.Length > 4)
    {
        if (iccor.EjecutarSQL(new object[] { args[4] }, out var filas, out var errorSql) == 0)
        {
            foreach (var fila in (object[])filas) Console.WriteLine(Texto(fila));
        }
        else
        {
            Console.WriteLine("Error: " + errorSql);
        }
    }
    Console.WriteLine("Fecha del servidor: " + iccor.BuscarFechaServidor());
}
catch (COMException ex)
{
    Console.WriteLine("Error: " + ex.Message);
}
finally
{
    iccor.Dispose();
}
