/*
 * A Unity-serializable grid of boolean rows with fourteen row slots by default, plus a Grid
 * reference.
 */
using UnityEngine;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[System.Serializable]
public class ArrayLayout
{
	[System.Serializable]
	public struct rowData
	{
		public bool[] row;
	}

	public rowData[]            rows = new rowData[14];
	public Grid					grid;
}
