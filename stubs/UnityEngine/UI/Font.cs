// Stand-in for UnityEngine.Font, the font of UI texts: it keeps the characters requested for its texture.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Font : Object
	{
		readonly HashSet<char> requested = new HashSet<char>();

		public void RequestCharactersInTexture(string characters)
		{
			foreach (char c in characters) requested.Add(c);
		}
	}
}
