/*
 * Reports an Alembic stream mesh's clip length as its end time minus its start time, in seconds.
 */
using System;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.ABC
{
	public class Alembi_ObjectMeshAnimation : ObjectMeshAnimation
	{ 
	
		AlembicStreamMesh player;

		public Alembi_ObjectMeshAnimation(AlembicStreamMesh player)
		{
			this.player = player;
		}

		public override TimeSpan ClipTime => TimeSpan.FromSeconds(player.EndTime - player.StartTime);
	}
}
