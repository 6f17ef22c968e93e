/*
 * Reads image files into textures set to clamp and bilinear filtering, and writes textures out as
 * PNG files. Save creates the target folder first.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;

internal static class TextureImporterExporter
{
	[NotNull]
	public static Texture2D Load([NotNull] string filename)
	{
		if (filename == null)
		{
			throw new ArgumentNullException("filename");
		}
		byte[] data = File.ReadAllBytes(filename);
		// The 2x2 size only serves as a starting size, since LoadImage resizes the texture to the
		// image's dimensions.
		Texture2D texture2D = new Texture2D(2, 2);
		texture2D.wrapMode = TextureWrapMode.Clamp;
		texture2D.filterMode = FilterMode.Bilinear;
		texture2D.name = "load " + filename;
		texture2D.LoadImage(data);
		return texture2D;
	}

	public static void Save([NotNull] string _name, [NotNull] Texture2D texture)
	{
		string directoryName = Path.GetDirectoryName(_name);
		if (directoryName != null)
		{
			Directory.CreateDirectory(directoryName);
		}
		// An existing file at this path is overwritten.
		File.WriteAllBytes(_name, texture.EncodeToPNG().NN("?"));
	}
}
