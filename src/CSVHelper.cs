/*
 * Appends one comma-separated row, preceded by a header row only when the file does not exist yet,
 * to a .csv file named after fileName in Unity's persistent data folder.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine;

public class CSVHelper
{
	public CSVHelper()
	{
	}

	public static void saveToLocal(List<string> titles, List<string> data, string fileName)
	{
		// Each row is a list of fields, and each one becomes a single output line with its fields
		// joined by commas as they are.
		List<List<string>> valueList = new List<List<string>>();
		string path = getPath(fileName);
		if (!File.Exists(path))
		{
			valueList.Add(titles);
		}
		valueList.Add(data);
		string[][] output = new string[valueList.Count][];
		for (int y = 0; y < output.Length; y++)
		{
			output[y] = valueList[y].ToArray();
		}

		StringBuilder sb = new StringBuilder();
		for (int index = 0; index < output.GetLength(0); index++)
		{
			sb.AppendLine(string.Join(",", output[index]));
		}
		// AppendText creates the file if it is missing, which is why the header check above has to
		// run first.
		StreamWriter outStream = File.AppendText(path);
		outStream.Write(sb);
		outStream.Close();
	}

	private static string getPath(string fileName)
	{
		return Path.Combine(Application.persistentDataPath, fileName + ".csv");
	}
}
