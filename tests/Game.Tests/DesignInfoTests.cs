/*
 * Builds a DesignInfo from DataModelShape objects, saves it with Serialize and reads the bytes
 * back into a fresh DesignInfo with Deserialize. The tests check that the title, the type, the
 * shape order, a keyframe position and a texture id survive. Each test launches a Game first and
 * disposes it at the end.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class DesignInfoTests
	{
		/// <summary>
		/// Gives the shape one keyframe at the given point with unit scale, so GetPosition(0) on
		/// the read shape should return that point.
		/// </summary>
		static DataModelShape Shape(string mesh, string texture, Vector3 at)
		{
			var shape = new DataModelShape();
			shape.modelBase.meshUID = mesh;
			shape.modelBase.textureUID = texture;
			shape.modelBase.keyframes = new List<DataModel.DataKeyframe>
			{
				new DataModel.DataKeyframe { positionX = at.x, positionY = at.y, positionZ = at.z, scaleX = 1, scaleY = 1, scaleZ = 1 }
			};
			return shape;
		}

		[Fact]
		public void DesignOfTwoShapesIsSavedAndReadBackEqual()
		{
			using var game = new Game();
			game.Launch();
			var design = new DesignInfo { globalUID = "d-2", title = "Robot", designType = EnuDesignType.Shaper };
			design.shapeList.Add(Shape("cube", "", new Vector3(1, 2, 3)));
			design.shapeList.Add(Shape("star", "tex", new Vector3(-4, 0, 5)));

			var read = new DesignInfo();
			read.Deserialize(design.Serialize());

			Assert.Equal("Robot", read.title);
			Assert.Equal(EnuDesignType.Shaper, read.designType);
			Assert.Equal(new List<string> { "cube", "star" }, read.shapeList.ConvertAll(s => s.modelBase.meshUID));
			// GetPosition(0) reads the first keyframe of the second shape, the one built at (-4,
			// 0, 5).
			Assert.Equal(new Vector3(-4, 0, 5), read.shapeList[1].GetPosition(0));
			Assert.Equal("tex", read.shapeList[1].modelBase.textureUID);
		}

		[Fact]
		public void AShapeWithoutKeyframesDoesNotStopTheDesignFromBeingRead()
		{
			using var game = new Game();
			game.Launch();
			var design = new DesignInfo { globalUID = "d-3", title = "Robot", designType = EnuDesignType.Shaper };
			design.shapeList.Add(Shape("cube", "", Vector3.one));
			DataModelShape bare = Shape("star", "", Vector3.zero);
			// Clear leaves an empty keyframe list rather than null; the design must still read
			// back with both shapes in their order.
			bare.modelBase.keyframes.Clear();
			design.shapeList.Add(bare);

			var read = new DesignInfo();
			read.Deserialize(design.Serialize());

			Assert.Equal(new List<string> { "cube", "star" }, read.shapeList.ConvertAll(s => s.modelBase.meshUID));
		}
	}
}
