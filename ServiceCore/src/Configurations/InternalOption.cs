/*
 * Works out the machine-wide program data folder and its data subfolder once, creating both if
 * they are missing.
 */
using System;
using System.IO;

namespace ServiceCore.Configurations
{
	public class InternalOption
	{
		public InternalOption()
		{
			//1.程序数据存储位置和程序安装位置是分开的
			var CommonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.Create);
			//1.1 程序数据默认存储位置
			this.ProgramDataDir = Path.Combine(CommonApplicationData, "FENRINIX", "lanrabex2");
			// DataBaseDir is built from ProgramDataDir, so the parent folder is created first and
			// then the subfolder.
			this.DataBaseDir = Path.Combine(ProgramDataDir, "data");
			if (!Directory.Exists(ProgramDataDir))
			{
				Directory.CreateDirectory(ProgramDataDir);
			}
			if (!Directory.Exists(DataBaseDir))
			{
				Directory.CreateDirectory(DataBaseDir);
			}
		}

		public string ProgramDataDir { get;private set; }

		public string DataBaseDir { get;private set; }
	}
}
