// Does what the desktop client does: dotnet run --project example -- HOST PORT USER SQL...
using System;
using KBiEdfamBD;

// The using block disposes the client whether the loop ends normally or the login returns early.
using (var server = new KBiEdfam())
{
    server.Set_Appserver(args[0], args[1]);
    // Only a result of 1 ends the program; the tests expect a 0 with error text when the host
    // can't be reached.
    if (server.ProgramLogin(new object[] { args[2] }, out object user, out string error) == 1)
    {
        Console.WriteLine(error);
        return;
    }
    Console.WriteLine("Fecha del servidor: " + server.BuscarFechaServidor());
    for (int i = 3; i < args.Length; i++)
    {
        Console.WriteLine(args[i]);
        // Each later argument is sent as one SQL text with no bound values.
        if (server.EjecutarSQL(new object[] { args[i] }, out object rows, out string sqlError) != 0)
            Console.WriteLine(sqlError);
        else
            foreach (object[] row in (object[])rows)
                Console.WriteLine(string.Join(" | ", row));
    }
}
