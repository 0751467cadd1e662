/*
 * Checks that the protobuf-net contract of the design data model keeps its values through a
 * serialize and deserialize. It covers a design holding two shapes, each built by Shape with one
 * keyframe, and false or zero values written to fields the test treats as starting at other
 * values. RoundTrip writes a value to a MemoryStream, rewinds it and reads the same type back. The
 * mesh metadata's tag lookup is checked for whole-word, case-insensitive matching.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataModel;
using ProtoBuf;
using Xunit;

namespace Game.Tests
{
	public class DataModelTests
	{
		/// <summary>
		/// Gives each shape one keyframe with a position, a scale, a colour and one modifier
		/// parameter, so nested messages, a list and a colour all pass through the round trip.
		/// </summary>
		static DataModelShapeBase Shape(string mesh, float x)
		{
			var key = new DataKeyframe { positionX = x, scaleX = 2f };
			key.colorPrimary = new SerializableColor(10, 20, 30, 255);
			key.modifierParams.Add(0.5f);
			return new DataModelShapeBase { meshUID = mesh, keyframes = new List<DataKeyframe> { key } };
		}

		[Fact]
		public void DesignWithTwoShapesRoundTripsThroughProtobuf()
		{
			var made = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
			var design = new DataModelDesign
			{
				globalUID = "d1", title = "Rocket", creationDate = made, modificationDate = made.AddDays(1),
				data = new DataModelShapeBaseList()
			};
			design.data.serializedShapes.Add(Shape("cube", 1f));
			design.data.serializedShapes.Add(Shape("star", -3f));

			var stream = new MemoryStream();
			Serializer.Serialize(stream, design);
			// Rewinds the stream; without this Deserialize would start reading at the end and find
			// no data.
			stream.Position = 0;
			var read = Serializer.Deserialize<DataModelDesign>(stream);

			Assert.Equal("Rocket", read.title);
			// Both dates are compared in UTC, so the assert holds whatever Kind the read DateTime
			// comes back with.
			Assert.Equal(made, read.creationDate.ToUniversalTime());
			Assert.Equal(made.AddDays(1), read.modificationDate.ToUniversalTime());
			Assert.Equal(new[] { "cube", "star" }, read.data.serializedShapes.ConvertAll(s => s.meshUID));
			// The keyframe of the second shape is read, so the asserts also show that the shape
			// order and the nested values survived.
			var key = read.data.serializedShapes[1].keyframes[0];
			Assert.Equal(-3f, key.positionX);
			Assert.Equal(20, key.colorPrimary.g);
			Assert.Equal(new List<float> { 0.5f }, key.modifierParams);
		}

		static T RoundTrip<T>(T value)
		{
			var stream = new MemoryStream();
			Serializer.Serialize(stream, value);
			stream.Position = 0;
			return Serializer.Deserialize<T>(stream);
		}

		[Fact]
		public void FalseAndZeroValuesOfFieldsThatStartOtherwiseSurviveTheRoundTrip()
		{
			var design = new DataModelDesign { isCustomisable = false, data = new DataModelShapeBaseList() };
			DataModelShapeBase shape = Shape("cube", 0f);
			// Both ids are set to 0 on purpose; if a zero were skipped on write and the reader
			// began from another value, the asserts below would fail.
			shape.shapeID = 0;
			shape.parentShapeID = 0;
			design.data.serializedShapes.Add(shape);
			DataModelDesign read = RoundTrip(design);
			Assert.False(read.isCustomisable);
			Assert.Equal(0, read.data.serializedShapes[0].shapeID);
			Assert.Equal(0, read.data.serializedShapes[0].parentShapeID);

			DataModelMeshMetadata meta = RoundTrip(new DataModelMeshMetadata { cost = 0, isOnServer = false, isModifiedLocally = false });
			Assert.Equal(0, meta.cost);
			Assert.False(meta.isOnServer);
			Assert.False(meta.isModifiedLocally);
		}

		[Fact]
		public void MeshTagMatchIsWholeWordAndCaseInsensitive()
		{
			var meta = new DataModelMeshMetadata();
			meta.tagDatas.Add(new DataModelTag { text = "Red" });
			Assert.True(meta.ContainsTag("red"));
			// "reds" must not match the tag "Red", so the lookup is no substring search.
			Assert.False(meta.ContainsTag("reds"));
		}
	}
}
