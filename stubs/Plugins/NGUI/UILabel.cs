// Stand-in for NGUI: UILabel (text widget; printed size is approximated from the character count).
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	static readonly Regex sBBCode = new Regex(@"\[([0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bius]|/?sub|/?sup|/?url(=[^\]]*)?)\]");

	string mText = "";
	int mFontSize = 16;
	Overflow mOverflow = Overflow.ShrinkContent;
	public UIFont bitmapFont;

	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			ProcessText();
		}
	}

	public int fontSize
	{
		get { return mFontSize; }
		set { mFontSize = Mathf.Clamp(value, 0, 256); ProcessText(); }
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set { mOverflow = value; ProcessText(); }
	}

	public override int width
	{
		get { return base.width; }
		set { base.width = value; ProcessText(); }
	}

	public Vector2 printedSize { get; private set; }

	// Raw size of the text on one line per '\n', without wrapping.
	internal static Vector2 Measure(string text, int fontSize)
	{
		// After BBCode tags are removed, each character counts as half the font size wide and each
		// line as one font size tall, so "Hi" at size 16 measures 16 by 16; NGUI measures the
		// font's glyphs instead.
		string[] lines = sBBCode.Replace(text ?? "", "").Split('\n');
		int longest = 0;
		foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
		return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize);
	}

	int WrappedLineCount(int maxWidth)
	{
		int count = 0;
		float charWidth = mFontSize * 0.5f;
		foreach (string line in sBBCode.Replace(mText, "").Split('\n'))
			count += Mathf.Max(1, Mathf.CeilToInt(line.Length * charWidth / Mathf.Max(1, maxWidth)));
		return count;
	}

	void ProcessText()
	{
		Vector2 raw = Measure(mText, mFontSize);
		switch (mOverflow)
		{
			case Overflow.ResizeFreely:
				printedSize = raw;
				mWidth = Mathf.Max(2, Mathf.CeilToInt(raw.x));
				mHeight = Mathf.Max(2, Mathf.CeilToInt(raw.y));
				break;
			case Overflow.ResizeHeight:
				printedSize = new Vector2(Mathf.Min(raw.x, mWidth), WrappedLineCount(mWidth) * mFontSize);
				mHeight = Mathf.Max(2, Mathf.CeilToInt(printedSize.y));
				break;
			default:
				printedSize = new Vector2(Mathf.Min(raw.x, mWidth), Mathf.Min(WrappedLineCount(mWidth) * mFontSize, mHeight));
				break;
		}
	}

	public void UpdateNGUIText()
	{
		NGUIText.fontSize = mFontSize;
		NGUIText.rectWidth = mWidth;
		NGUIText.rectHeight = mHeight;
	}
}
