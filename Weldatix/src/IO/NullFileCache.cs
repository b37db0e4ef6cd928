/*
 * Stands in for a FileCache without caching: every update, check and recopy reports success
 * without doing work, and lookups hand back the remote path unchanged.
 */
using System.Collections.Generic;

namespace Weldatix.IO
{
	class NullFileCache : FileCache
	{
		public NullFileCache() : base(null)
		{
		}

		protected override void UpdateAll()
		{
		}

		protected override bool Update(List<string> filesToUpdate)
		{
			return true;
		}

		protected override void EnsureFileInCache(string remoteFilePath, string localFilePath)
		{
		}

		public override bool CheckAndUpdate()
		{
			return true;
		}

		public override bool RecopyFile(string localFilePath)
		{
			return true;
		}

		public override string GetFilePath(string remoteFilePath, bool validate)
		{
			// The validate flag is ignored, so callers always get the remote path itself.
			return remoteFilePath;
		}
	}
}
