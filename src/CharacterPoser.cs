using System;
using System.Collections.Generic;
using DataModel;
using UnityEngine;

/// <summary>
/// Poses the character: picks a bone through its BoneTarget and keeps the pose in the open
/// design's DataModelCharacter (bone local positions and local Euler rotations, bone by bone).
/// </summary>
public class CharacterPoser
{
	public GameObject CurrentBone;

	public bool isPosed;

	public bool needsBoneRotationUpdate;

	public DateTime lastHasPosedDailyCheck = DateTime.MinValue;

	private List<Transform> bones = new List<Transform>();

	private Vector3[] restPositions = new Vector3[0];

	public void SetBones(List<Transform> newBones, Vector3[] rest)
	{
		bones = new List<Transform>(newBones);
		CurrentBone = null;
		SetRestPositions(rest);
		ResetPose();
	}

	public void SetRestPositions(Vector3[] rest)
	{
		restPositions = rest;
		for (int i = 0; i < bones.Count && i < rest.Length; i++)
		{
			bones[i].localPosition = rest[i];
		}
	}

	private void ResetPose()
	{
		for (int i = 0; i < bones.Count; i++)
		{
			if (i < restPositions.Length)
			{
				bones[i].localPosition = restPositions[i];
			}
			bones[i].localRotation = Quaternion.identity;
		}
		isPosed = false;
		Controller.Instance.RefreshAvatarMesh();
	}

	public void SelectBone(GameObject boneTarget)
	{
		Transform bone = boneTarget.transform.parent;
		CurrentBone = (bone != null) ? bone.gameObject : null;
		ShowPoseHandles();
	}

	public void DeselectBones()
	{
		CurrentBone = null;
		ShowPoseHandles();
	}

	/// <summary>
	/// The editor's rotation handles (rotate_x, rotate_y, rotate_z, rotate_free) sit on the selected
	/// bone and turn it; with no bone selected they are hidden.
	/// </summary>
	private void ShowPoseHandles()
	{
		ShapeManager shapeManager = ShapeManager.Instance;
		if (shapeManager.rotationHandles == null)
		{
			shapeManager.rotationHandles = UnityEngine.Object.Instantiate(shapeManager.rotationHandlePrefab);
		}
		shapeManager.rotationHandles.transform.parent = (CurrentBone != null) ? CurrentBone.transform : null;
		shapeManager.rotationHandles.transform.localPosition = Vector3.zero;
		shapeManager.rotationHandles.transform.localRotation = Quaternion.identity;
		shapeManager.rotationHandles.SetActive(CurrentBone != null);
	}

	/// <summary>
	/// Stores the current pose in the open design and rebuilds the body for it.
	/// </summary>
	public void UpdateBoneRotationValues()
	{
		needsBoneRotationUpdate = false;
		Controller.Instance.RefreshAvatarMesh();
		DesignInfo design = (ShapeManager.Instance != null) ? ShapeManager.Instance.GetDesign() : null;
		if (design == null || bones.Count == 0)
		{
			return;
		}
		DataModelCharacter data = new DataModelCharacter();
		data.bonePositions = new SerializableVector3[bones.Count];
		data.boneRotations = new SerializableVector3[bones.Count];
		for (int i = 0; i < bones.Count; i++)
		{
			Vector3 position = bones[i].localPosition;
			Vector3 rotation = bones[i].localEulerAngles;
			data.bonePositions[i] = new SerializableVector3(position.x, position.y, position.z);
			data.boneRotations[i] = new SerializableVector3(rotation.x, rotation.y, rotation.z);
		}
		design.characterBoneData = data;
		design.lastChange = DateTime.Now.Ticks;
	}

	/// <summary>
	/// Puts a saved pose on the bones; data made for another skeleton leaves the rest pose.
	/// </summary>
	public void ApplyBoneData(DataModelCharacter data)
	{
		ResetPose();
		if (data == null || data.bonePositions == null || data.boneRotations == null || data.bonePositions.Length != bones.Count || data.boneRotations.Length != bones.Count)
		{
			return;
		}
		for (int i = 0; i < bones.Count; i++)
		{
			SerializableVector3 position = data.bonePositions[i];
			SerializableVector3 rotation = data.boneRotations[i];
			bones[i].localPosition = new Vector3(position.x, position.y, position.z);
			bones[i].localEulerAngles = new Vector3(rotation.x, rotation.y, rotation.z);
			isPosed |= rotation.x != 0f || rotation.y != 0f || rotation.z != 0f;
		}
		Controller.Instance.RefreshAvatarMesh();
	}

	/// <summary>
	/// Back to the rest pose with nothing selected, when the editor is left.
	/// </summary>
	public void ClearBoneData()
	{
		CurrentBone = null;
		needsBoneRotationUpdate = false;
		ResetPose();
	}
}
