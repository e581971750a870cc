/*
 * Holds per-channel settings. One class derives an auto-fluorescence value from a stored percent,
 * gain and range. The other takes a channel name from the end of a description string.
 */
using System;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
	/// <summary>
	/// CytoExpert自动补偿通道信息
	/// </summary>
	internal class CytoExpertAutoFlInfo
	{
		public CytoExpertAutoFlInfo()
		{
			ChannelName = string.Empty;						// 通道名称（含描述）
			ParameterName = string.Empty;					// 通道代号
			dFlValuePercent = 0;
			dFlGain = 0;
			AutoFlRange = 1;
		}

		public string ChannelName { get; set; }

		public string ParameterName { get; set; }

		private double dFlValuePercent;

		private double dFlGain;

		/// <summary>
		/// Returns percent × gain ÷ AutoFlRange, or 0 when the range is zero. With the default
		/// range of 1, a percent of 50 and a gain of 2 give 100.
		/// </summary>
		public double AutoFlValue
		{
			get
			{
				if (DoubleUtilities.IsZero(AutoFlRange))
				{
					return 0;
				}
				return (dFlValuePercent * dFlGain) / AutoFlRange;
			}
		}

		public double AutoFlRange { get; set; }

		/// <param name="percent"></param>
		public void SetAutoFlValuePercent(double percent)
		{
			dFlValuePercent = percent;
		}

		/// <param name="gain"></param>
		public void SetAutoFlGain(double gain)
		{
			dFlGain = gain;
		}
	}


	internal class CytoExpertChannelInfo
	{
		public CytoExpertChannelInfo()
		{
			ParameterName = string.Empty;					// 通道代号
			Description = string.Empty;						// 通道描述
			Range = 0;										// 通道的调压范围
		}

		public string ParameterName { get; set; }

		public string Description { get; set; }

		public double Range { get; set; }

		/// <summary>
		/// 通道名称
		/// </summary>
		public string ChannelName
		{
			get
			{
				// Takes the last space-separated token, so "Laser FL1" gives "FL1". An empty
				// Description gives an empty string.
				string description = Description.Trim();
				string[] segments = description.Split(new char[] { ' ' });
				if (segments != null && segments.Length > 0)
				{
					return segments[segments.Length - 1];
				}
				return null;
			}
		}
	}
}
