/*
 * Runs the credits screen. It spreads the developer figures in shuffled order across a horizontal
 * range and builds one text block per paragraph of the credits text. It then scrolls the container
 * upward until the content has passed and leaves for the previously recorded module, or for the
 * player selector.
 */
using System.Linq;
using QuateVia.playerselector;
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable IDE1006

public class Credits : GameModule
{

	#region Fields

	private TextAsset creditsFile { get; set; }

	public TextAsset defaultCreditsFile;
	private static SceneName previousModuleType = SceneName.Default;

	[SerializeField]
	private GameObject textPrefab;
	[SerializeField]
	private RectTransform creditsContainer;

	private float speed = 10 * 0.02f;

	public GameObject developers;
	public GameObject player;

	public float overallSpeedFactor = 1.0f;

	public float developersAreaMin;
	public float developersAreaMax;

	float contentHeight;

	#endregion

	#region Properties

	public static SceneName PreviousModuleType
	{
		get { return previousModuleType; }
		set { previousModuleType = value; }
	}

	#endregion
	
	public override bool OnAvatarScale(ref Vector3 scaleMul, QuateVia.avatar.AvatarBodyPart bodyPart)
	{
		return false;
	}
	
	void Awake()
	{
		int childCount = developers.transform.childCount;

		//the developer without a progress will not be shown
		if(PlayerHandler.CurrentPlayer == null)
		{
			player.SetActive(false);
			childCount--;
		}

		float width = developersAreaMax-developersAreaMin;
		// Evenly spaced slots: with min 0, max 6 and four figures, offset is 2 and the slots are
		// 0, 2, 4 and 6.
		float offset = width/(childCount-1);


		int[] idx = new int[childCount];
		for(int i = 0; i < childCount; i++)
		{
			idx[i] = i;
		}

		// Shuffling the slot indices gives each visible figure a random slot. The loop below fills
		// slots in child order and skips inactive children.
		idx.Shuffle();

		int count = 0;

		for(int i = 0; i < developers.transform.childCount; i++)
		{

			if(developers.transform.GetChild(i).gameObject.activeInHierarchy)
			{
				developers.transform.GetChild(i).transform.localPosition =
				                                    new Vector3(developersAreaMin + idx[count] * offset,0,0);
				count++;
			}

		}

		creditsFile = Resources.Load("credits") as TextAsset;
		if (creditsFile == null)
		{
			creditsFile = defaultCreditsFile;
		}

		// Paragraphs are separated by blank lines. The "\n\n" separator matches only LF newlines,
		// and empty entries are dropped.
		var lines = creditsFile.text.Split(new [] { "\n\n" }, System.StringSplitOptions.RemoveEmptyEntries );

		foreach (var line in lines)
		{
			var o = Instantiate(textPrefab, creditsContainer);
			var text = o.GetComponent<TMP_Text>();
			text.text = PrepareText(line);
		}
	}

	private static string PrepareText(string line)
	{
		// Replaces one fixed name and turns red color tags orange in each block before display.
		return line.Replace("GraphoGame", "GraphoLearn").Replace("<color=red>", "<color=orange>");
	}

	private void Start()
	{
		Camera guiCamera = QuateVia.Game.GetGUICamera();
		Vector2 pos;
		// Finds the local position of the screen's bottom-left corner inside the parent, so the
		// container starts at the bottom edge.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(creditsContainer.parent as RectTransform, Vector2.zero, guiCamera, out pos);

		creditsContainer.localPosition = new Vector3(0f, pos.y, 0f);

		LayoutRebuilder.ForceRebuildLayoutImmediate(creditsContainer);

		// Example: a height of 2000 with start Y -500 gives 2500, so the content scrolls 3000
		// units before exiting.
		contentHeight = creditsContainer.sizeDelta.y - pos.y;
	}

	private void Update()
	{
		
		var t = creditsContainer;
		
		var pos = t.position;
        pos.y += speed * Time.deltaTime * overallSpeedFactor;
		t.position = pos;
		
		if ((t.localPosition.y) >= contentHeight)
		{
			ExitModule();
			this.enabled = false;
		}
	}

	public override bool ExitModule()
	{

		// Update and outside callers can both trigger exit; only the first call switches modules.
		if (exitedAlready)
		{
			return false;
		}
		exitedAlready = true;
		
		if (PreviousModuleType == SceneName.Default)
		{
			PlayerSelector.StartPlayerSelector();
		}
		else
		{
			QuateVia.Game.Instance.ActivateModule(PreviousModuleType);
		}

		return true;
	}
	private bool exitedAlready;
}
