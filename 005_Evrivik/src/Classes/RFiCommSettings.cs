/*
 * Adds a radio channel, power amplifier flag, power level and speed to the addressed serial
 * settings, saving them as integer and bool keys after the inherited ones. Loading passes each
 * current value as the fallback, so a store without these keys leaves the defaults (channel 0,
 * amplifier off, level 0, speed 4) in place.
 */
using System;

namespace Evrivik.Classes
{
	[Serializable()]
	public class RFiCommSettings : RFiCommSettingsBase
	{
		protected const string ParamChannel = "Channel";
		protected const string ParamPowerAmplifierOn = "PowerAmplifierOn";
		protected const string ParamPowerLevel = "PowerLevel";
		protected const string ParamSpeed = "Speed";

		private int channel = 0;
		private bool powerAmplifierOn = false;
		private int powerLevel = 0;
		private int speed = 4;

		public RFiCommSettings()
		{
		}

		public int Channel
		{
			get
			{
				return channel;
			}
			set
			{
				channel = value;
			}
		}

		public bool PowerAmplifierOn
		{
			get
			{
				return powerAmplifierOn;
			}
			set
			{
				powerAmplifierOn = value;
			}
		}

		public int PowerLevel
		{
			get
			{
				return powerLevel;
			}
			set
			{
				powerLevel = value;
			}
		}

		public int Speed
		{
			get
			{
				return speed; 
			}
			set 
			{
				speed = value;
			}
		}

		/// <summary>
		/// Inherited keys go first, then channel, amplifier flag, power level and speed under the
		/// same prefix.
		/// </summary>
		protected internal override void ToSettings(Settings settings, string section, string param)
		{
			base.ToSettings(settings, section, param);
			settings.SetInteger(section, param + ParamChannel, this.Channel);
			settings.SetBool(section, param + ParamPowerAmplifierOn, this.PowerAmplifierOn);
			settings.SetInteger(section, param + ParamPowerLevel, this.PowerLevel);
			settings.SetInteger(section, param + ParamSpeed, this.Speed);
		}
		
		/// <summary>
		/// Each fallback is the current value, so missing keys change nothing.
		/// </summary>
		protected internal override void FromSettings(Settings settings, string section, string param)
		{
			base.FromSettings(settings, section, param);
			this.Channel = settings.GetInteger(section, param + ParamChannel, this.Channel);
			this.PowerAmplifierOn = settings.GetBool(section, param + ParamPowerAmplifierOn, this.PowerAmplifierOn);
			this.PowerLevel = settings.GetInteger(section, param + ParamPowerLevel, this.PowerLevel);
			this.Speed = settings.GetInteger(section, param + ParamSpeed, this.Speed);
		}
	}
}
