using UnityEngine;

public class Fix3dTextCS : MonoBehaviour {
	public string text;
	public bool tashkeel = true;
	public bool hinduNumbers = true;
	
	/// <summary>
	/// Fix runs once in Start, so later changes to text are not shown.
	/// </summary>
	void Start () {
        //this gets the text to fix & replace it with the fixed version, 
        //you shouldn't run it every frame due to performance cost
        GetComponent<TextMesh>().text = ArabicSupport.ArabicFixer.Fix(text, tashkeel, hinduNumbers);
	}
	
	void Update () {
	
	}
}
