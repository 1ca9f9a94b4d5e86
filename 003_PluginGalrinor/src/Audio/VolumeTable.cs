/*
 * Maps volume points from 0 to 100 to decibel values and resamples them by linear interpolation
 * into arrays of any length, either in dB or as amplitude ratios.
 */
using System;
using System.Collections.Generic;

namespace Plugin.Galrinor.Audio
{
	public class VolumeTable
	{
		List<PointValue> list = new List<PointValue>();

		class PointValue
		{
			public int Point { get; set; }
			public double DB { get; set; }
		}

		/// <summary>
		/// Removes any entry already at this point, so each point keeps only its latest dB value.
		/// </summary>
		public void Add(int point, double db)
		{
			while (true)
			{
				var findIdx = list.FindIndex(v => v.Point == point);
				if (findIdx < 0)
					break;

				list.RemoveAt(findIdx);
			}
			list.Add(new PointValue() { Point = point, DB = db });
		}
		public void Clear()
		{
			list.Clear();
		}
		public double[] ToArrayDB(int length)
		{
			var temp = new List<PointValue>(list);
			// An empty table becomes a flat 0 dB curve.
			if (temp.Count == 0)
			{
				temp.Add(new PointValue() { Point = 0, DB = 0 });
			}
			temp.Sort((v0, v1) => { return v0.Point >= v1.Point ? 1 : -1; });
			// A missing 0 or 100 point copies the dB of the lowest or highest entry, so the curve
			// is flat beyond the given points.
			if (!temp.Exists(v => v.Point == 0))
			{
				temp.Insert(0, new PointValue() { Point = 0, DB = temp[0].DB });
			}
			if (!temp.Exists(v => v.Point == 100))
			{
				temp.Add(new PointValue() { Point = 100, DB = temp[temp.Count - 1].DB });
			}
			double[] points;
			{
				points = new double[temp.Count];
				for (int i = 0; i < points.Length; i++)
				{
					points[i] = (double)temp[i].Point / 100;
				}
			}
			double[] result = new double[length];
			for (int i = 0; i < result.Length; i++)
			{
				// Output i samples the curve at i/(length-1); for example, points (0, -20 dB) and
				// (100, 0 dB) with length 3 give -20, -10, 0.
				var key = 1.0 / (result.Length - 1) * (double)i;
				for (int j = 1; j < points.Length; j++)
				{
					if (key <= points[j])
					{
						var weight = (key - points[j - 1]) / (points[j] - points[j - 1]);
						result[i] = (temp[j].DB - temp[j - 1].DB) * weight + temp[j - 1].DB;
						break;
					}
				}
			}
			return result;
		}
		public double[] ToArray(int length)
		{
			var temp = ToArrayDB(length);
			for (int i = 0; i < temp.Length; i++)
			{
				// Converts dB to an amplitude ratio: -20 dB gives 0.1 and 0 dB gives 1.
				temp[i] = Math.Pow(10, temp[i] / 20);
			}
			return temp;
		}
	}
}
