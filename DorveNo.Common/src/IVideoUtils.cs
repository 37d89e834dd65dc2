/*
 * Contract for reading a video file's duration and a thumbnail, given its path.
 */
using System;using System.Collections.Generic;using System.Text;namespace DorveNo.Common.Services
{
	public interface IVideoUtils
	{
		 double GetVideoDuration(String videoPath);

		String GetVideoThumbnail(String videoPath);
	}
}
