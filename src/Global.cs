using System;
using System.Linq;

namespace Jalmelix.Mobile
{
	public static class Funções
	{
		/// <summary>
		/// Verifica se a string começa com qualquer um da lista informada
		/// </summary>
		public static bool ComeçaCom(this string str, params string[] strs)
		{
			// Both sides are lowered with the current culture, so matching ignores case; an empty
			// strs gives false.
			return (from x in strs
					where str.ToLower().StartsWith(x.ToLower())
					select x).Count() > 0;
		}

		/// <summary>
		/// Verifica se a string termina com qualquer um da lista informada
		/// </summary>
		public static bool TerminaCom(this string str, params string[] strs)
		{
			return (from x in strs
					where str.ToLower().EndsWith(x.ToLower())
					select x).Count() > 0;
		}
		
		/// <summary>
		/// Retorna uma string contendo apenas os caracteres númerios da string especificada.
		/// </summary>
		public static string ApenasNúmeros(string texto)
		{
			// The null lands in the exceções parameter, so only the ten digits are kept; the null
			// check below handles this.
			return ApenasNúmeros(texto, null);
		}
		
		/// <summary>
		/// Retorna uma string contendo apenas os caracteres númerios da string especificada, além dos caracteres de exceção.
		/// </summary>
		public static string ApenasNúmeros(string texto, params char[] exceções)
		{
			// A null text gives an empty string instead of an error.
			if (texto == null)
			{
				return "";
			}

			string retorno = "";
			string caracteresAceitos = "0123456789";

			if (exceções != null)
			{
				foreach (char x in exceções)
				{
					caracteresAceitos += x.ToString();
				}
			}

			foreach (char carac in texto)
			{
				// Matching is by exact char, so extra characters passed as exceções are kept
				// wherever they appear; duplicates in exceções change nothing.
				if (caracteresAceitos.IndexOf(carac) != -1)
				{
					retorno += carac.ToString();
				}

			}
			return retorno;
		}

	}
}
