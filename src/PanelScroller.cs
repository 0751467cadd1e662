using UnityEngine;

/// <summary>
/// Listent to this script and it will scroll panel which assigned to it.
/// If you want to move panel to the one direction then use oppositeDirectionButton to nullify the effects 
/// when user press oppositeDirectionButton.
/// </summary>
public class PanelScroller : MonoBehaviour
{
	public enum Direction
	{
		Up = 0,
		Down = 1,
		Left = 2,
		Right = 3,
	}
	
	public Direction direction = Direction.Right;
	public UIScrollView panelToScroll;
	public PanelScroller oppositeDirectionButton;
	public int additionalShift = 0;
	
	// Public field to check if panel is currently scrolling. Used to wait for panel to scroll up or down to make static calculations for scroller.
	[HideInInspector]
	public bool isScrolling = false;
	
	// Will call method OnEndReached of this object if panelKind reached it's end from left or up.
	// Usually you want put this script on the same object but it's not obligatory.
	// Note that your script should inherits from MonoBehaviour
	public GameObject eventReceiver;
	public string functionName = "OnEndReached";
	
	// Will store start and end x coordinate for current clipedRegion and of panel.
	private Vector3 vPanelEndPosition;
	private Vector3 vPanelStartPosition;
	private float fStartTime;
	
	void LateUpdate()
	{
		if (isScrolling)
		{
			Vector4 clipedRegion = panelToScroll.panel.finalClipRegion;
			
			float ratio;
			
			if(direction == Direction.Left || direction == Direction.Right)
			{
				// The speed ratio keeps the duration tied to the visible size: moving 2 clip
				// half-widths takes 1 s, so a 200-wide hop with a half-width of 200 takes 2 s.
				ratio = (vPanelEndPosition.x != vPanelStartPosition.x) ?
					(2f * clipedRegion.z / Mathf.Abs(vPanelEndPosition.x - vPanelStartPosition.x)) : 1f;
			}
			else
			{
				ratio = (vPanelEndPosition.y != vPanelStartPosition.y) ?
					(2f * clipedRegion.w / Mathf.Abs(vPanelEndPosition.y - vPanelStartPosition.y)) : 1f;
			}
			
			// Lerp clamps t at 1, so the exact end position is reached and the equality check
			// below can stop the scroll.
			Vector3 currentPosition = Vector3.Lerp(vPanelStartPosition, vPanelEndPosition, (Time.time - fStartTime) * ratio);
			Vector3 dOffset = (direction == Direction.Left || direction == Direction.Right) ?
				new Vector3(currentPosition.x - clipedRegion.x, 0f, 0f) : new  Vector3(0f,currentPosition.y - clipedRegion.y, 0f);
			
			// Moving by the difference from the current clip centre lets the scroll view apply
			// only the per-frame step.
			panelToScroll.MoveRelative(-dOffset);
			
			if (currentPosition == vPanelEndPosition)
			{
				isScrolling = false;
			}
		}
	}
	
	void OnClick()
	{
		// Without clipping there is no visible window to scroll, and the axis check below skips
		// directions the content does not overflow.
		if (!panelToScroll || !panelToScroll.panel || panelToScroll.panel.clipping == UIDrawCall.Clipping.None)
			return;
		
		// If panel is scrollable to this side then we change animation position.
		if (((direction == Direction.Left || direction == Direction.Right) && !panelToScroll.shouldMoveHorizontally) ||
			((direction == Direction.Up || direction == Direction.Down) && !panelToScroll.shouldMoveVertically))
			return;
		
		Vector4 clipedRegion = panelToScroll.panel.finalClipRegion;
		Bounds panelBounds = panelToScroll.bounds;
		Vector3 panelSize = panelBounds.size;
		
		// If we press the button on the opposite direction then we move to this side at once.
		if (oppositeDirectionButton != null && oppositeDirectionButton.isScrolling)
		{
			// Stopping the opposite button ends its animation at once, so the two never pull the
			// panel in turn.
			oppositeDirectionButton.isScrolling = false;
		}
		
		// Set animation data
		vPanelStartPosition = new Vector3(clipedRegion.x, clipedRegion.y, 0);
		
		// If panel is not currently scrolling then set target position to the center of clipped region.
		if (!isScrolling)
		{
			// While a scroll is still running the new target builds on the previous target, so
			// repeated clicks queue extra steps rather than restarting from where the panel is
			// now.
			vPanelEndPosition = vPanelStartPosition;
		}
		
		fStartTime = Time.time;
		
		switch(direction)
		{
			case Direction.Down:
			// Steps one clip height, half-size w, down, clamped so the window never passes the
			// bottom of the content.
			float endPanelY = vPanelEndPosition.y - 2 * clipedRegion.w - additionalShift < -panelSize.y ?
				-panelSize.y + clipedRegion.w : vPanelEndPosition.y - clipedRegion.w - additionalShift;
				
				// Near the end the receiver can add more content, and the bounds are then
				// remeasured so the step can go further. This test compares against y as the
				// scroll is vertical.
				if(eventReceiver != null && vPanelEndPosition.y - endPanelY < clipedRegion.w + additionalShift)
				{
					eventReceiver.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
					
					panelToScroll.InvalidateBounds();
					
					panelSize = panelToScroll.bounds.size;
					
					endPanelY = vPanelEndPosition.y - 2 * clipedRegion.w - additionalShift < -panelSize.y ?
						-panelSize.y + clipedRegion.w : vPanelEndPosition.y - clipedRegion.w - additionalShift;
				}
				
				isScrolling = (endPanelY != clipedRegion.y) ? true : false;
				
				vPanelEndPosition += new Vector3(0, endPanelY - vPanelEndPosition.y, 0);
				
				break;
			case Direction.Up:
				
				// Scrolling up is capped at 0, the top of the content.
				endPanelY = ((vPanelEndPosition.y + clipedRegion.w + additionalShift) > 0f) ?
					0f : (vPanelEndPosition.y + clipedRegion.w + additionalShift);
				
				isScrolling = (endPanelY != clipedRegion.y) ? true : false;
				
				vPanelEndPosition += new Vector3(0, endPanelY - vPanelEndPosition.y, 0);
				
				break;
			case Direction.Left:
				// Scrolling left is capped at 0, the left edge of the content.
				float endPanelX = ((vPanelEndPosition.x) > (clipedRegion.z + additionalShift)) ?
					(vPanelEndPosition.x - clipedRegion.z - additionalShift) : 0f;
				
				isScrolling = (endPanelX != clipedRegion.x) ? true : false;
				
				vPanelEndPosition += new Vector3(endPanelX - vPanelEndPosition.x, 0, 0);
				
				break;
			case Direction.Right:
				// Steps one clip width right, or stops at panelSize.x - z so the window ends at
				// the right edge of the content.
				endPanelX = ((vPanelEndPosition.x + 2 * clipedRegion.z + additionalShift < panelSize.x)) ?
					(vPanelEndPosition.x + clipedRegion.z + additionalShift) : (panelSize.x - clipedRegion.z);
				
				if(eventReceiver != null && endPanelX - vPanelEndPosition.x < clipedRegion.z + additionalShift)
				{
					eventReceiver.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
					
					panelToScroll.InvalidateBounds();
					
					panelSize = panelToScroll.bounds.size;
					
					endPanelX = ((vPanelEndPosition.x + 2 * clipedRegion.z + additionalShift < panelSize.x)) ?
						(vPanelEndPosition.x + clipedRegion.z + additionalShift) : (panelSize.x - clipedRegion.z);
				}
				
				isScrolling = (endPanelX != clipedRegion.x) ? true : false;
				
				vPanelEndPosition += new Vector3(endPanelX - vPanelEndPosition.x, 0, 0);
				
				break;
			}
	}
}
