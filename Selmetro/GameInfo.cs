/*
 * Holds one save record of progress, high score, volume levels and per-row stage data, and writes
 * or reads it as XML through XmlSerializer. Clone chains the two: it serializes into a memory
 * stream, rewinds it and deserializes a new instance.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using MySystem;

namespace Selmetro
{
	public class GameInfo
	{
		public int version;
		public int currentLevel;
		public int currentStage;
		public int highScore;
		public int bgmVolume = 5;
		public int seVolume = 5;
		public int[][] stepRecord = new int[5][];
		public int[] clearStage = new int[5];

		/// <summary>
		/// Each of the five rows gets ten step entries set to 100 and a clearStage of -1, after
		/// which row 0 becomes 9 and row 4 becomes -2.
		/// </summary>
		public GameInfo()
		{
			for (int y = 0; y < 5; y++)
			{
				stepRecord[y] = new int[10];
				for (int x = 0; x < 10; x++)
				{
					stepRecord[y][x] = 100;
				}
				clearStage[y] = -1;
			}
			clearStage[0] = 9;
			clearStage[4] = -2;
		}

		public void SetFullOpen()
		{
			for (int y = 0; y < 5; y++)
			{
				clearStage[y] = 9;
			}
		}

		/// <summary>
		/// Any exception is swallowed and reported as false instead of thrown.
		/// </summary>
		public bool Serialize(Stream stream)
		{
			try
			{
				System.Xml.Serialization.XmlSerializer seri = new System.Xml.Serialization.XmlSerializer(typeof(GameInfo));
				seri.Serialize(stream, this);
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Returns null, not an exception, when the stream cannot be read as a GameInfo.
		/// </summary>
		public static GameInfo Deserialize(Stream stream)
		{
			try
			{
				System.Xml.Serialization.XmlSerializer seri = new System.Xml.Serialization.XmlSerializer(typeof(GameInfo));
				return (GameInfo)seri.Deserialize(stream);
			}
			catch (Exception)
			{
			}
			return null;
		}

		public GameInfo Clone()
		{
			MemoryStream stream = new MemoryStream();
			Serialize(stream);
			// Rewinding is required because Serialize leaves the position at the end, where
			// Deserialize would find no data.
			stream.Position = 0;
			return Deserialize(stream);
		}

		public void Dump()
		{
		}
	}
}
