using UnityEngine;

/// <summary>
/// The Doodler's input: while the Doodler is active, the pointer draws curves on the model through
/// the painter (press on the model, drag, release) or picks a curve (press on it).
/// </summary>
public class DoodlerIO : Singleton<DoodlerIO>
{
	public bool doodlerIsActive;

	public bool doodlerTutorialActive;

	private PaintCurveMeshComponent _painter;

	public PaintCurveMeshComponent painter
	{
		get
		{
			if (_painter == null)
			{
				ReferenceManagerEditor refs = ReferenceManagerEditor.Instance;
				if (refs != null)
				{
					_painter = (refs.doodlerPainter != null) ? refs.doodlerPainter : refs.paintCurveMeshComponent;
				}
				if (_painter == null)
				{
					_painter = Object.FindObjectOfType<PaintCurveMeshComponent>();
				}
				if (_painter == null)
				{
					GameObject holder = new GameObject("DoodlerPainter");
					if (refs != null && refs.doodlerObject != null)
					{
						holder.transform.parent = refs.doodlerObject.transform;
					}
					_painter = holder.AddComponent<PaintCurveMeshComponent>();
				}
			}
			return _painter;
		}
	}

	private void Update()
	{
		if (!doodlerIsActive || ShapeManager.Instance == null || !ShapeManager.Instance.isEditorEnabled || DesignManager.Instance == null || !DesignManager.Instance.ownerOfCurrentDesign)
		{
			return;
		}
		if (DesignManager.Instance.currentModule == EnuDesignType.Competition || !painter.gameObject.activeInHierarchy)
		{
			return;
		}
		if (Input.GetMouseButtonDown(0))
		{
			painter.PointerDown(Input.mousePosition);
			if (painter.IsDrawing)
			{
				// A stroke on the model must not also orbit the camera.
				ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.DoNothing;
			}
		}
		else if (Input.GetMouseButton(0))
		{
			painter.PointerDrag(Input.mousePosition);
			if (painter.IsDrawing && TutorialManager.Instance.needSomeDoodling)
			{
				TutorialManager.Instance.cameraMovementReceived++;
			}
		}
		else if (Input.GetMouseButtonUp(0))
		{
			bool wasDrawing = painter.IsDrawing;
			painter.PointerUp();
			if (wasDrawing && ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.DoNothing)
			{
				ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
			}
		}
	}
}
