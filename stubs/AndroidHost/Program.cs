// The program of the README's start command: does Android's part and no more. Starts the app's launcher activity
// with the intent extras of its command line, then reads the commands of DESIGN.md on standard input.
//   options: --cnpj N  --beta  --api URL  --cookie URL NAME VALUE (repeatable)  --storage DIR
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Webkit;
using Jalmelix.Dispositivo;

var intent = new Intent();
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--cnpj": intent.PutExtra("cnpj", args[++i]); break;
        case "--beta": intent.PutExtra("beta", true); break;
        case "--api": intent.PutExtra("api", args[++i]); break;
        case "--cookie": CookieManager.Instance.SetCookie(args[i + 1], args[i + 2] + "=" + args[i + 3]); i += 3; break;
        case "--storage": Aparelho.Armazenamento = args[++i]; break;
        default: Console.Error.WriteLine("opção desconhecida: " + args[i]); return 2;
    }
}

Aparelho.Iniciar(Assembly.Load("Jalmelix.Mobile"), intent);

string linha;
while ((linha = Console.ReadLine()) != null && linha.Trim() != "quit")
{
    var partes = linha.Trim().Split(' ', 2);
    var resto = partes.Length > 1 ? partes[1] : "";
    switch (partes[0])
    {
        case "": break;
        case "tap": Aparelho.Tocar(resto); break;
        case "storage": var kv = resto.Split(' ', 2); Aparelho.Armazenar(kv[0], kv.Length > 1 ? kv[1] : ""); break;
        case "keyboard": Aparelho.AbrirTeclado(int.Parse(resto)); break;
        case "choose": Aparelho.Escolher(resto); break;
        case "token": Aparelho.NovoToken(); break;
        case "push": Aparelho.Mensagem(resto, new System.Collections.Generic.Dictionary<string, string>()); break;
        case "data": Aparelho.Mensagem(null, resto.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "")); break;
        case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(resto, System.Globalization.CultureInfo.InvariantCulture))); break;
        default: Console.Error.WriteLine("comando desconhecido: " + linha); break;
    }
}
// Android ends the whole process, with the threads that the app left running.
Environment.Exit(0);
return 0;
