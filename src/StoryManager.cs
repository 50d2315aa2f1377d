/*
 * Runs one chapter of a branching, XML-scripted story. It picks the chapter's text asset by
 * language, restores the saved position, nested choice path, conditions and background from
 * PlayerPrefs, and walks storyItem nodes of type Background, StoryLine/Narator and Choices. For
 * each line, the '#'-separated action string is split, sorted by ActionPriorities and either run
 * at once or queued in actionStack and parameterStack; CheckAndExecuteAction later releases that
 * queue when other components call back. SetupCharacter places the speaker on the left, right or
 * middle holder and TypeText types the line. Player taps reach ShowFullText, which advances lines,
 * siblings and nested choice branches, or ends the chapter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Xml;
using System.Linq;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;
using System.Xml.Linq;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Reached through the lazily found Instance, so only one StoryManager is expected in the scene.
/// Most of its state is per line and is reset in ShowNextLine, HandleActions and SetupCharacter, so
/// the order in which those run matters.
/// </summary>
public class StoryManager : MonoBehaviour
{
    #region Classes it uses - Line, StoryLine, Choices, Answer

    /// <summary>
    /// Parsed lines of the current StoryLine item. After the first load, LoadStoryItem passes the
    /// same temporaryStoryLines list to AssignNewList each time, so lines and temporaryStoryLines
    /// are one list object that is cleared and refilled for every new item.
    /// </summary>
    public class StoryLine
    {
        public List<Line> lines;

        public StoryLine()
        {
            lines = new List<Line>();
        }

        /// <summary>
        /// Keeps the given list by reference rather than copying it, which is what ties lines to
        /// temporaryStoryLines.
        /// </summary>
        public StoryLine(List<Line> newLines)
        {
            lines = newLines;
        }

        public void ClearAllLines()
        {
            lines.Clear();
        }

        /// <summary>
        /// Also stores the reference, so a later Clear on the caller's list empties lines as well.
        /// </summary>
        public void AssignNewList(List<Line> newLines)
        {
            lines = newLines;
        }
    }
    /// <summary>
    /// Question and answers of the current Choices item. The answers list is the reused
    /// temporaryAnswers object, so it is cleared and refilled for each Choices item instead of
    /// being replaced.
    /// </summary>
    public class Choices
    {
        public Line question;
        public List<Answer> answers;

        /// <summary>
        /// Both arguments are stored by reference; LoadStoryItem later overwrites the two fields
        /// directly instead of building a new Choices.
        /// </summary>
        public Choices(Line newQuestion, List<Answer> newAnswers)
        {
            question = newQuestion;
            answers = newAnswers;
        }

        public void ClearAllAnswers()
        {
            answers.Clear();
        }
    }

    /// <summary>
    /// Rebuilt in LoadXML from the selected chapter, padded to two digits: chapter 7 gives
    /// "Chapter07" and chapter 12 gives "Chapter12". In the code shown it is only read to build the
    /// test-mode Resources path.
    /// </summary>
    public static string fileName = "Chapter";

    /// <summary>
    /// One scripted line. Its text may hold TextMeshPro tags and the "****" placeholder, which
    /// TypeText replaces with the player's name inside the Line object itself.
    /// </summary>
    public class Line
    {
        public string actor;
        public string emotion;
        public string action;
        public string text;

        /// <summary>
        /// The action defaults to an empty string because HandleActions calls Equals(string.Empty)
        /// on it, so an empty string is what means "no action".
        /// </summary>
        public Line(string newActor, string newEmotion, string newText, string newAction = "")
        {
            actor = newActor;     //Actor is just the name of character. It will search through charactersHolder and find the one it needs to activate
            emotion = newEmotion; //Emotion names are: neutral, confused, angry, annoyed, sad, smirking, worried, surprised, happy
            action = newAction;   //Actions are various things for various purpose. Moments for changing background, phonecall, sms, and so on
            text = newText;
        }
    }

    /// <summary>
    /// One selectable answer of a Choices item. HandleResponse also uses idResponse as a zero-based
    /// index: the branch it opens is the storyItem child at that position under the Choices node.
    /// </summary>
    public class Answer
    {
        public int idResponse;
        public string text;
        /// <summary>
        /// Empty when the XML has no price attribute; ShowFullText passes it unchanged to
        /// ChoiceButton.SetPrice.
        /// </summary>
        public string price;
        /// <summary>
        /// Loaded from Resources under "Thumbnails/" plus the attribute value, or null when the
        /// attribute is missing.
        /// </summary>
        public Sprite thumbnail;
        /// <summary>
        /// Run through HandleActions when this answer is picked. ShowFullText also checks it for
        /// "DressUp" to choose the thumbnail prefab.
        /// </summary>
        public string action;

        public Answer(int newIdResponse, string newText, string newPrice = "", Sprite newThumbnail = null, string newAction = "")
        {
            idResponse = newIdResponse;   //Each response needs to have an id, so that next line can know which one was chosen, without lot of struggle
            text = newText;
            price = newPrice;
            thumbnail = newThumbnail;
            action = newAction;
        }
    }
    #endregion

    #region Variables (public and private)

    /// <summary>
    /// Source of the per-language chapter XML assets, the character thumbnails and outfit data, and
    /// the flags that RefreshGlobalVariables copies into GlobalVariables.
    /// </summary>
    public ScriptableObjectChapter scriptableObjectChapter;
    /// <summary>
    /// Pool of every character object. Idle characters are parked here inactive and found by
    /// "Character_" plus the script actor name. The special objects Character_Narator,
    /// Character_SMS, Character_Call, Character_Narator_Clock and Character_Narator_Calendar live
    /// here as well.
    /// </summary>
    public Transform allCharactersHolder;
    [Space(10)]
    public GameObject leftCharacterHolder;
    public GameObject rightCharacterHolder;
    public GameObject middleCharacterHolder;
    [Space(10)]
    public TextMeshProUGUI leftCharacterText;
    public TextMeshProUGUI rightCharacterText;
    public TextMeshProUGUI middleCharacterText;
    [Space(10)]
    public TextMeshProUGUI leftCharacterNameHolder;
    public TextMeshProUGUI rightCharacterNameHolder;
    public TextMeshProUGUI middleCharacterNameHolder;
    [Space(10)]
    public Transform leftCharacterChoicesHolder;
    public Transform rightCharacterChoicesHolder;
    public Transform middleCharacterChoicesHolder;
    [Space(10)]
    public TextMeshProUGUI leftCharacterCloudText;
    public TextMeshProUGUI rightCharacterCloudText;
    [Space(10)]
    [HideInInspector]
    public int lastMessageType_left = 0;
    [HideInInspector]
    public int lastMessageType_right = 0;
    /// <summary>
    /// Whole chapter document; nodes are addressed as xml/storyItem and nested storyItem children.
    /// </summary>
    public XmlDocument xml;
    [HideInInspector]
    public int currentStoryItemIndex;
    [HideInInspector]
    public int currentStoryLineIndex;
    [HideInInspector]
    public string currentStoryItemType;
    /// <summary>
    /// One entry per nesting level, paired with currentStoryItemNodeList. Entry 0 is the root
    /// level; each chosen branch that has children pushes a level and the end of a branch pops one.
    /// </summary>
    [HideInInspector]
    public List<int> currentStoryItemIndexList;
    /// <summary>
    /// The last entry is the storyItem node now being played. Sibling lookups go through its
    /// ParentNode, so the entry must be replaced whenever the item index at that level changes.
    /// </summary>
    [HideInInspector]
    public List<XmlNode> currentStoryItemNodeList;

    public StoryLine currentStoryLineItem;
    public Choices currentChoicesItem;

    /// <summary>
    /// Per-character delay factor: TypeText waits Time.deltaTime times this value, so at 60 frames
    /// per second each visible character takes about 0.0167 × 3 = 0.05 s.
    /// </summary>
    float typingTextDuration = 3f;

    /// <summary>
    /// False when the bubble type and speaker stay the same, so SetupCharacter skips the ShowText
    /// animation for a continuing bubble.
    /// </summary>
    bool shouldAnimateMessageType = true;
    /// <summary>
    /// True when the speaker changed or was newly placed. It triggers the holder's Show animation
    /// and drives the ping-pong position swap.
    /// </summary>
    bool shouldAnimateCharacter = true;

    /// <summary>
    /// Set by a tap while a line is typing. TypeText checks it before each character, stops, writes
    /// the whole text and resets it.
    /// </summary>
    public bool showFullMessage;
    /// <summary>
    /// True only after a line has finished typing; ShowFullText consumes it, so one tap advances at
    /// most one step.
    /// </summary>
    public bool canTapToContinue;
    bool firstAppearanceOfAnyCharacter = true;
    public List<StoryCharacter> listOfCharacters;
    /// <summary>
    /// True until the first LoadStoryItem completes. While it is true the restored line index and
    /// saved speaker position are kept, and a Background item is set without a transition.
    /// </summary>
    bool firstLoad = true;
    [Space(10)]
    public GameObject choiceAnswerPrefab;
    public GameObject choiceAnswerWithThumbPrefab;
    public GameObject choiceQuestionPrefab;
    public GameObject choiceQuestionForThumbsPrefab;
    public Animator transparentBackgroundAnimator;

    public int selectedChoiceResponseID = -1;
    /// <summary>
    /// Static so other components can read and set it. While it is true, HandleActions leaves an
    /// open SMS or call open when a line lacks the matching action.
    /// </summary>
    public static bool responseSelected = false;
    /// <summary>
    /// Cleared each time a new set of answers is shown by ShowFullText.
    /// </summary>
    public static bool cannotClickAgainOnResponse = false;

    /// <summary>
    /// Set by the "Thinking" action and cleared at the start of every ShowNextLine before that
    /// line's actions run, so it lasts one line. It sends text to the cloud and skips the typing
    /// layer weight in TypeText.
    /// </summary>
    bool activeCharacterIsThinking;
    /// <summary>
    /// Shown in place of the speaker's name while activeCharacterHideName is set.
    /// </summary>
    string hiddenName = "???????";
    /// <summary>
    /// Set by actions that pick activeCharacter themselves (SMS, call, clock, calendar, moments,
    /// selfie) so SetupCharacter keeps their choice instead of looking up the line's actor.
    /// SetupCharacter clears it at its end, so the choice lasts one line.
    /// </summary>
    bool characterSetWithAction;
    [HideInInspector]
    public bool animationForActionIsActive;
    /// <summary>
    /// True from the first SMS action until a line without Sms, SmsMe or HiddenSms. It keeps the
    /// speaker in the middle and routes text into the phone object.
    /// </summary>
    bool smsActive;
    [HideInInspector]
    public bool momentActive;
    /// <summary>
    /// Set by the first SMS or hidden SMS. ShowNextLineAfterAction then defers typing into
    /// doAction, and the next tap in ShowFullText clears it, opens the SMS and releases the queue.
    /// </summary>
    bool mustClickToContinueActivity;
    /// <summary>
    /// Set by the SMS actions; not read by the code in this class.
    /// </summary>
    bool textObjectOverridenWithAction;
    /// <summary>
    /// True when a running SMS switches to another sender, so SetupCharacter replays WriteSMS
    /// instead of the first-message animation.
    /// </summary>
    bool animateCharacterSMS;
    int firstSMStype = 0; // 1 - for incoming message, 2 - for me
    Line temporaryLineForVariousPurposes;
    int phoneCallActive = 0; //0 - nema, 1 - active, zvoni, 2 - active, pricaju
    /// <summary>
    /// Forces the holder's Show animation on the next SetupCharacter after a background change,
    /// moment or selfie has hidden it.
    /// </summary>
    bool animateCharacterOverride = false;
    /// <summary>
    /// Set when an empty line showed only the tap button; the next line with text then plays
    /// ShowText even though nothing else changed.
    /// </summary>
    bool animateMessageOverride = false;
    List<int> listOfIndexesForNestedChoices;

    /// <summary>
    /// Set when an emotion change starts in SetupCharacter. ShowFullText ignores taps while it is
    /// true, until FinishWaitForEmotion clears it.
    /// </summary>
    bool waitForEmotion = false;
    /// <summary>
    /// While true, typing and the name label wait; SetupSMSparams clears it, writes the name and
    /// thumbnail and starts typing.
    /// </summary>
    bool waitForAnimateSMStexting = false;
    [HideInInspector]
    public Transform activeCharacter;
    /// <summary>
    /// Saved to PlayerPrefs as an int by SavePrefsStoryItem and restored by LoadProgress for the
    /// first line after a resume.
    /// </summary>
    Positions characterPosition;
    /// <summary>
    /// The position holder chosen last; its parent's Animator is what hide and show calls play on.
    /// </summary>
    Transform objectForCharacterPosition;
    /// <summary>
    /// Answer holder of the speaker's position, set only for Choices items.
    /// </summary>
    Transform activeChoiceHolder;
    /// <summary>
    /// The TextMeshPro target for typing. It is set to null after backgrounds, moments and bubble
    /// resets, and code that hides text checks it for null first.
    /// </summary>
    TextMeshProUGUI textForActiveCharacter;
    TextMeshProUGUI nameForActiveCharacter;

    /// <summary>
    /// Delay before the first item is loaded. Awake sets it after LoadXML, so the value
    /// LoadProgress writes is replaced before it is used.
    /// </summary>
    float initialDelay;

    private string[] actionPriorities = new string[] { "momentend", "changebg", "changeplayername", "selfie", "momentstart", "sms", "phonecall" };

    /// <summary>
    /// Lower numbers run first. SortActionsByPriority moves actions whose lowercased text contains
    /// one of these names to the front in this order, and ExecuteActions queues any action whose
    /// own priority is higher than the last one recorded for the line.
    /// </summary>
    private enum ActionPriorities
    {
        MomentEnd = 0,
        Memory = 1,
        ChangeBg = 2,
        ChangePlayerName = 3,
        Selfie = 4,
        MomentStart = 5,
        MomentPlayAnimation = 6,
        HideName = 7,
        Sms = 8,
        PhoneCall = 9,
        NotPriority = 10
    }

    ListOfEmotions currentEmotion;
    /// <summary>
    /// Every queued step takes one string; parameterStack holds its argument at the same index as
    /// in actionStack.
    /// </summary>
    delegate void ActionDelegate(string parameter = "");
    bool activeCharacterHideName; //This will prevent from doing actual hiding, we'll handle it here!
    bool hiddenSMSactive; //This will container ifSMS is shown with Not Existant contact image
    bool forceShowTextAfterEmptyLine; //This will force text to be shown after showing empty line message
    /// <summary>
    /// The current line's actions after splitting on '#', reordered in place by
    /// SortActionsByPriority.
    /// </summary>
    private List<string> temporaryActions;
    /// <summary>
    /// Reused answer list; see Choices for why it is cleared rather than replaced.
    /// </summary>
    private List<Answer> temporaryAnswers;

    /// <summary>
    /// Deferred step, usually TypeTextAction, run by DoActionIfHaveAny or by the must-click branch
    /// of ShowFullText.
    /// </summary>
    private ActionDelegate doAction;
    bool dontChangeCharacterPositionFirstTime = true; //ovo je flag da se sa Narator charactera u Middle pomeri na Left. INICIJANDO!
    /// <summary>
    /// Queue of steps waiting on a priority action. Every add here is paired with an add to
    /// parameterStack, so the two stay the same length.
    /// </summary>
    private List<ActionDelegate> actionStack;
    private List<string> parameterStack;
    /// <summary>
    /// Priorities recorded for the current line, both for actions run at once and for queued ones,
    /// in the order they were met. CheckAndExecuteAction removes entry 0 each time a priority
    /// action reports it is done.
    /// </summary>
    private List<int> stackOfPriorities;
    /// <summary>
    /// The priority removed by the latest CheckAndExecuteAction call.
    /// </summary>
    private int prioritiesStackLastValue = -1;

    /// <summary>
    /// Union of the conditions of all unlocked chapters, minus the cleared ones; storyItem
    /// condition attributes are tested against this list only.
    /// </summary>
    public List<string> listOfConditionsGlobal;
    /// <summary>
    /// Only this chapter's conditions; it is what AddCondition and RemoveCondition save under
    /// "Conditions_Chapter" plus the chapter number.
    /// </summary>
    public List<string> listOfConditionsCurrentChapter;
    /// <summary>
    /// Conditions removed during play, saved as a '#' list so LoadProgress can drop them from the
    /// other chapters' saved lists too.
    /// </summary>
    public List<string> listOfClearedConditions;

    /// <summary>
    /// Tap hint shown by ShowTutorial five seconds after a line finishes, unless a tap cancels the
    /// Invoke first.
    /// </summary>
    public GameObject tutorialHolder;
    /// <summary>
    /// Replaces "****" in typed text and question bubbles, and is shown as the name for the actor
    /// "Me".
    /// </summary>
    public static string mainActorCustomName;

    [HideInInspector]
    public static bool placeForInterstitial;


    /// <summary>
    /// Script actor names, taken from the part before '#' of each comma-separated entry in
    /// characters_en; an entry Name#extra gives Name.
    /// </summary>
    private string[] actorNames;
    /// <summary>
    /// Display names matched to actorNames by index; GetIndexOfActorName finds the index and the
    /// translation at the same slot is shown.
    /// </summary>
    private string[] actorTranslations;
    #endregion


    #region Singleton access
    private static StoryManager instance;
    /// <summary>
    /// Looks the object up on first use and caches it; later calls return the cached reference.
    /// </summary>
    public static StoryManager Instance { get { if (instance == null) { instance = FindObjectOfType(typeof(StoryManager)) as StoryManager; } return instance; } }
    #endregion

    #region Awake, LoadFirstStoryItem
    /// <summary>
    /// Order matters here. GlobalVariables is refreshed first, the lists are created before LoadXML
    /// fills them, and LoadXML runs LoadProgress, which sets the indices used to choose the start
    /// delay.
    /// </summary>
    private void Awake()
    {
        RefreshGlobalVariables();
        placeForInterstitial = false;

        currentStoryItemIndexList = new List<int>();
        currentStoryItemNodeList = new List<XmlNode>();
        
        actionStack = new List<ActionDelegate>();
        stackOfPriorities = new List<int>();
        parameterStack = new List<string>();
        LoadXML();
        showFullMessage = false;
        canTapToContinue = false;
        responseSelected = false;
        cannotClickAgainOnResponse = false;
        lastMessageType_left = -1;
        lastMessageType_right = -1;
        selectedChoiceResponseID = -1;
        // Created before the coroutine below loads the first item, which adds lines to it.
        temporaryStoryLines = new List<Line>();
        GlobalVariables.sceneToLoad = string.Empty;

        BackgroundHandler.Instance.TransitionOFFWithoutEffects();
        if (currentStoryItemIndex == 0 && currentStoryLineIndex == 0 && currentStoryItemIndexList.Count < 2)
        {
            initialDelay = 0.25f;
        }
        else
        {
            initialDelay = 1f;
        }
        // Deferred through a coroutine so the first item loads after the delay rather than inside
        // Awake.
        StartCoroutine(LoadFirstStoryItem(initialDelay));

        RefreshTexts();

        // Restores the grayscale look of a memory scene that was active when the game was left.
        if (PlayerPrefs.HasKey("MemoryActive") && Camera.main.GetComponent<Grayscale>() != null)
        {
            Camera.main.GetComponent<Grayscale>().enabled = true;
        }
    }

    /// <summary>
    /// Copies the chapter's flags into GlobalVariables, which SetupCharacter, the dress-up actions
    /// and ShowFullText read.
    /// </summary>
    private void RefreshGlobalVariables()
    {
        GlobalVariables.naratorHasNoCharacter = scriptableObjectChapter.scriptableObj.naratorHasNoCharacter;
        GlobalVariables.pingPongCharacterPositions = scriptableObjectChapter.scriptableObj.pingPongCharacterPositions;
        GlobalVariables.characterTypeIsAnima2D = scriptableObjectChapter.scriptableObj.characterTypeIsAnima2D;
        GlobalVariables.thumbsForClothesAndHair = scriptableObjectChapter.scriptableObj.thumbsForClothesAndHair;
    }

    /// <summary>
    /// Resets every character listed in the thumbnails to outfit 0 and hair 0 and clears its saved
    /// GlassesOff flag. Each listed actor needs a matching Character_ child under
    /// allCharactersHolder. It is called only at a fresh chapter start.
    /// </summary>
    private void DressUpAllCharactersToDefault()
    {
        for (int i = 0; i < scriptableObjectChapter.scriptableObj.characterThumbnails.Length; i++)
        {
            allCharactersHolder.Find("Character_" + scriptableObjectChapter.scriptableObj.characterThumbnails[i].actorName).GetComponent <StoryCharacter> ().SetupOutfitForCharacter_simple2D(0);
            allCharactersHolder.Find("Character_" + scriptableObjectChapter.scriptableObj.characterThumbnails[i].actorName).GetComponent <StoryCharacter> ().SetupHairForCharacter_simple2D(0);
            //Hiding glasses
            if (PlayerPrefs.HasKey("GlassesOff_" + scriptableObjectChapter.scriptableObj.characterThumbnails[i].actorName))
            {
                PlayerPrefs.DeleteKey("GlassesOff_" + scriptableObjectChapter.scriptableObj.characterThumbnails[i].actorName);
            }
        }
    }

    /// <summary>
    /// Restores the saved item and line index, the speaker position and the player's name, then
    /// rebuilds the condition lists.
    /// </summary>
    private void LoadProgress()
    {
        listOfConditionsGlobal = new List<string>();
        listOfConditionsCurrentChapter = new List<string>();
        // Without a saved name, the current static value is kept.
        mainActorCustomName = PlayerPrefs.GetString("CustomPlayerName", mainActorCustomName);

        // The item key marks a resume; the line index and position are read alongside it because
        // SavePrefsStoryItem always writes all three together.
        if (PlayerPrefs.HasKey("CurrentStoryItemIndex"))
        {
            currentStoryItemIndex = PlayerPrefs.GetInt("CurrentStoryItemIndex");
            currentStoryLineIndex = PlayerPrefs.GetInt("CurrentStoryLineIndex");
            characterPosition = (Positions)PlayerPrefs.GetInt("CurrentCharacterPosition");
            initialDelay = 0.75f;
        }
        else
        {
            currentStoryItemIndex = 0;
            currentStoryLineIndex = 0;
        }

        if (PlayerPrefs.HasKey("CurrentBG"))
        {
            BackgroundHandler.Instance.currentBgName = PlayerPrefs.GetString("CurrentBG");
            BackgroundHandler.Instance.SetBackground();
        }
  
        // Reads every unlocked chapter's '#'-joined list; for example "met#gift" adds "met" and
        // "gift" to the global list, once each.
        for (int i = 1; i <= GlobalVariables.lastUnlockedChapter; i++)
        {
            if (PlayerPrefs.HasKey("Conditions_Chapter" + i))
            {
                string[] conditionInString = PlayerPrefs.GetString("Conditions_Chapter" + i).Split('#');
                for (int j = 0; j < conditionInString.Length; j++)
                {
                    if (!listOfConditionsGlobal.Contains(conditionInString[j]))
                    {
                        listOfConditionsGlobal.Add(conditionInString[j]);
                    }
                    // Only the selected chapter's entries go into the current list, so saving it
                    // back never copies another chapter's conditions under this chapter's key.
                    if (i == GlobalVariables.currentChapterSelected && !listOfConditionsCurrentChapter.Contains(conditionInString[j]))
                    {
                        listOfConditionsCurrentChapter.Add(conditionInString[j]);
                    }
                }
            }
        }

        //Remove cleared conditions
        if (PlayerPrefs.HasKey("ClearedConditions"))
        {
            string[] ctemp = PlayerPrefs.GetString("ClearedConditions").Split('#');
            // Kept listed, so the next set or clear saves them again.
            listOfClearedConditions = new List<string>(ctemp);
            // Cleared conditions are removed from the global list only; the per-chapter list keeps
            // whatever its own saved string holds.
            for (int i = 0; i < ctemp.Length; i++)
            {
                if (listOfConditionsGlobal.Contains(ctemp[i]))
                {
                    listOfConditionsGlobal.Remove(ctemp[i]);
                }
            }
        }
    }

    /// <summary>
    /// EndChapter deletes the item and line keys, so their presence is what LoadProgress treats as
    /// a chapter in progress.
    /// </summary>
    private void SavePrefsStoryItem()
    {
        PlayerPrefs.SetInt("CurrentStoryItemIndex", currentStoryItemIndex);
        PlayerPrefs.SetInt("CurrentStoryLineIndex", currentStoryLineIndex);
        PlayerPrefs.SetInt("CurrentCharacterPosition", (int)characterPosition);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Appends one level of the nested path to two parallel '#' lists: the chosen response and the
    /// index of the Choices item at that level. For example, choosing response 2 at item 5 and then
    /// response 0 at item 3 gives "2#0" and "5#3".
    /// </summary>
    private void SaveNestedNodeResponse(int responseID, int majorStoryItemIndex)
    {
        string resultString;
        string resultString2;

        if (PlayerPrefs.HasKey("ResponseArray"))
        {
            resultString = PlayerPrefs.GetString("ResponseArray") + "#" + responseID;
            resultString2 = PlayerPrefs.GetString("NestedChoiceIndexArray") + "#" + majorStoryItemIndex;
        }
        else
        {
            resultString = responseID.ToString();
            resultString2 = majorStoryItemIndex.ToString();
        }
        PlayerPrefs.SetString("ResponseArray", resultString);
        PlayerPrefs.SetString("NestedChoiceIndexArray", resultString2);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Drops the last level from both lists, so "2#0" and "5#3" become "2" and "5". A single entry
    /// deletes both keys, which LoadXML reads as being at the root level.
    /// </summary>
    private void RemoveLastNestedNodeResponse()
    {
        if (PlayerPrefs.HasKey("ResponseArray"))
        {
            string[] responses = PlayerPrefs.GetString("ResponseArray").Split('#');
            string[] storyItemsIndex = PlayerPrefs.GetString("NestedChoiceIndexArray").Split('#');
            if (responses.Length == 1)
            {
                PlayerPrefs.DeleteKey("ResponseArray");
                PlayerPrefs.DeleteKey("NestedChoiceIndexArray");
                PlayerPrefs.Save();
            }
            else
            {
                string resultString = responses[0];
                string resultString2 = storyItemsIndex[0];
                for (int i = 1; i < responses.Length - 1; i++)
                {
                    resultString += "#" + responses[i];
                    resultString2 += "#" + storyItemsIndex[i];
                }
                PlayerPrefs.SetString("ResponseArray", resultString);
                PlayerPrefs.SetString("NestedChoiceIndexArray", resultString2);
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// Asks the chapter asset for the selected language first and falls back to the per-language
    /// fields. An unknown code, or a language without an asset, falls back to English.
    /// </summary>
    private TextAsset GetChapter()
    {
        TextAsset chapter = scriptableObjectChapter.scriptableObj.FindChapterXML(LanguageManager.selectedLanguage);
        if (chapter != null)
        {
            return chapter;
        }
        else
        {
            switch (LanguageManager.selectedLanguage)
            {
                case "en":
                    chapter = scriptableObjectChapter.scriptableObj.chapter_en;
                    break;
                case "br":
                    chapter = scriptableObjectChapter.scriptableObj.chapter_br;
                    break;
                case "de":
                    chapter = scriptableObjectChapter.scriptableObj.chapter_de;
                    break;
                case "es":
                    chapter = scriptableObjectChapter.scriptableObj.chapter_es;
                    break;
                case "fr":
                    chapter = scriptableObjectChapter.scriptableObj.chapter_fr;
                    break;
                case "id":
                    chapter = scriptableObjectChapter.scriptableObj.chapter_id;
                    break;
                case "it":
                    chapter = scriptableObjectChapter.scriptableObj.chapter_it;
                    break;
                case "pt":
                    chapter = scriptableObjectChapter.scriptableObj.chapter_pt;
                    break;
                case "ru":
                    chapter = scriptableObjectChapter.scriptableObj.chapter_ru;
                    break;
                case "sr":
                    chapter = scriptableObjectChapter.scriptableObj.chapter_sr;
                    break;
                case "tr":
                    chapter = scriptableObjectChapter.scriptableObj.chapter_tr;
                    break;
                default:
                    chapter = scriptableObjectChapter.scriptableObj.chapter_en;
                    break;
            }
            if (chapter == null)
            {
                chapter = scriptableObjectChapter.scriptableObj.chapter_en;
            }
        }
        return chapter;
    }

    /// <summary>
    /// Loads the chapter document, then restores progress and rebuilds the node path to the saved
    /// position.
    /// </summary>
    private void LoadXML()
    {
        TextAsset temporaryTextAsset = null;

        if (GlobalVariables._TestMode)
        {
            // In test mode a shortened copy under Resources/shortened is tried first; without one
            // the normal chapter is used.
            fileName = GlobalVariables.currentChapterSelected >= 10 ? "Chapter" + GlobalVariables.currentChapterSelected + "_en shortened" : "Chapter0" + GlobalVariables.currentChapterSelected + "_en shortened";
            temporaryTextAsset = Resources.Load("shortened/" + fileName) as TextAsset;
            if (temporaryTextAsset == null)
            {
                temporaryTextAsset = GetChapter();
            }
        }
        else
        {
            fileName = GlobalVariables.currentChapterSelected >= 10 ? "Chapter" + GlobalVariables.currentChapterSelected : "Chapter0" + GlobalVariables.currentChapterSelected;
            temporaryTextAsset = GetChapter();
        }

        xml = new XmlDocument();
        // Progress is loaded only after the document exists, because the nested path below is
        // resolved against its nodes.
        xml.LoadXml(temporaryTextAsset.text);

        LoadProgress();
        listOfIndexesForNestedChoices = new List<int>();
        // Rebuilds the nesting stacks from the saved path. With ResponseArray "1#0",
        // NestedChoiceIndexArray "4#2" and a saved item index 3, the index list becomes [4, 2, 3].
        // Each deeper node is the storyItem under the chosen response of the node before it: root
        // item 4, then response 1's item 2, then response 0's item 3.
        if (PlayerPrefs.HasKey("ResponseArray"))
        {
            int firstIndex = int.Parse(PlayerPrefs.GetString("NestedChoiceIndexArray").Split('#')[0]);
            currentStoryItemIndexList.Add(firstIndex);
            currentStoryItemNodeList.Add(xml.SelectNodes("xml/storyItem").Item(firstIndex));
            string[] temporaryResponses = PlayerPrefs.GetString("ResponseArray").Split('#');
            string[] storyIndex = PlayerPrefs.GetString("NestedChoiceIndexArray").Split('#');
            for (int i = 0; i < temporaryResponses.Length; i++)
            {
                // The last level uses the saved item index; each other level uses the Choices
                // index saved for the next level.
                int currentStoryIndex = i == temporaryResponses.Length - 1 ? currentStoryItemIndex : int.Parse(storyIndex[i + 1]);
                currentStoryItemNodeList.Add(currentStoryItemNodeList[currentStoryItemNodeList.Count - 1].SelectNodes("storyItem").Item(int.Parse(temporaryResponses[i])).SelectNodes("storyItem").Item(currentStoryIndex));
                currentStoryItemIndexList.Add(currentStoryIndex);
            }
        }
        else
        {
            currentStoryItemIndexList.Add(currentStoryItemIndex);
            currentStoryItemNodeList.Add(xml.SelectNodes("xml/storyItem").Item(currentStoryItemIndex));
        }

        // Comma-separated actor list; only the part before '#' of each entry is kept as the name
        // to match.
        string[] temporaryCharacterList = xml.SelectSingleNode("xml/characters_en").InnerText.Split(',');


        actorNames = new string[temporaryCharacterList.Length];
        for (int i = 0; i < temporaryCharacterList.Length; i++)
        {
            actorNames[i] = temporaryCharacterList[i].Split('#')[0];
        }



        actorTranslations = xml.SelectSingleNode("xml/characters_Translation").InnerText.Split(',');
    }

    /// <summary>
    /// Linear, case-sensitive search over actorNames; -1 means the actor has no translation, and
    /// callers then show the raw script name.
    /// </summary>
    private int GetIndexOfActorName(string actorName)
    {
        for (int i = 0; i < actorNames.Length; i++)
        {
            if (actorName.Equals(actorNames[i]))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Resets outfits only on a fresh chapter with no saved branch, then loads the current item
    /// after a delay.
    /// </summary>
    IEnumerator LoadFirstStoryItem(float initialDelay)
    {
        if (currentStoryItemIndex == 0 && currentStoryLineIndex == 0 && !PlayerPrefs.HasKey("ResponseArray"))
        {
            DressUpAllCharactersToDefault();
        }
        // Siblings are found through the current node's parent, so the same lookup works at the
        // root and inside branches.
        XmlNode currentStoryItemNode = currentStoryItemNodeList[currentStoryItemNodeList.Count - 1].ParentNode.SelectNodes("storyItem").Item(currentStoryItemIndex);
        // A Background item waits only 0.2 s, because the background change itself fills the
        // start.
        if (currentStoryItemNode.Attributes["type"].Value.Equals("Background"))
        {
            yield return new WaitForSeconds(0.2f);
        }
        else
        {
            yield return new WaitForSeconds(initialDelay);
        }
        LoadStoryItem(currentStoryItemIndex);
    }

    #endregion

    #region Load story items - StoryLine, Background, Choices

    private List<Line> temporaryStoryLines;

    /// <summary>
    /// Resolves the item by index among the current node's siblings and stores it as the current
    /// node, then handles it by its type attribute. A failed condition skips the item instead.
    /// </summary>
    public void LoadStoryItem(int storyItemIndex)
    {
        if (!firstLoad)
        {
            currentStoryLineIndex = 0;
        }
        // This is also the list that currentStoryLineItem.lines refers to, so the previous item's
        // lines are gone from here on.
        if (temporaryStoryLines.Count > 0)
        {
            temporaryStoryLines.Clear();
        }

        XmlNode temporaryStoryItem = currentStoryItemNodeList[currentStoryItemNodeList.Count - 1].ParentNode.SelectNodes("storyItem").Item(storyItemIndex);
        // Replacing the last entry keeps the node stack pointing at the item now being played.
        currentStoryItemNodeList[currentStoryItemNodeList.Count - 1] = temporaryStoryItem;

        // Every '#'-separated condition must be in the global list; "met#gift" with only "met" set
        // skips the item. Both branches below give the same result for a single condition.
        if (temporaryStoryItem.Attributes["condition"] != null)
        {
            if (temporaryStoryItem.Attributes["condition"].Value.Contains("#"))
            {
                string[] goThroughAllConditions = temporaryStoryItem.Attributes["condition"].Value.Split('#');
                for (int i = 0; i < goThroughAllConditions.Length; i++)
                {
                    if (!listOfConditionsGlobal.Contains(goThroughAllConditions[i]))
                    {
                        SkipStoryItem();
                        return;
                    }
                }
            }
            else
            {
                if (!listOfConditionsGlobal.Contains(temporaryStoryItem.Attributes["condition"].Value))
                {
                    SkipStoryItem();
                    return;
                }
            }
            
        }


        // The background name is the value of the item's first child node, that is its text.
        if (temporaryStoryItem.Attributes["type"].Value.Equals("Background"))
        {
            BackgroundHandler.Instance.currentBgName = temporaryStoryItem.ChildNodes.Item(0).Value;
            PlayerPrefs.SetString("CurrentBG", BackgroundHandler.Instance.currentBgName);
            PlayerPrefs.Save();
            // The effect is written into the background manager's shared asset before either the
            // first set or the transition below reads it.
            BackgroundHandler.Instance.bgManager.scriptableObj.backgroundEffects = ChapterManager.BgEffects.LeftToRight;
            // The first item sets the background directly with no transition, since nothing is on
            // screen yet.
            if (firstLoad)
            {
                placeForInterstitial = true;
                BackgroundHandler.Instance.FindAndSetBackground();
            }
            else
            {
                placeForInterstitial = true;
                BackgroundHandler.Instance.TransitionON();
                if (textForActiveCharacter != null)
                {
                    if (!textForActiveCharacter.text.Equals(string.Empty) && textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
                    {
                        textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0);
                    }
                }
                if (objectForCharacterPosition != null)
                {
                    objectForCharacterPosition.parent.GetComponent<Animator>().Play("Hide", 0, 0);
                }
                // The speaker was hidden for the transition, so the next SetupCharacter must play
                // Show again; the -1 values make the next bubble appear without a hide.
                animateCharacterOverride = true;
                lastMessageType_left = lastMessageType_right = -1;
                textForActiveCharacter = null;
            }
        }
        else if (temporaryStoryItem.Attributes["type"].Value.Equals("StoryLine") || temporaryStoryItem.Attributes["type"].Value.Equals("Narator"))
        {
            if (placeForInterstitial) { placeForInterstitial = false; } //this doesn't always happen. This is saved through loading saves and so if that happen, boolean is not turned back off. We must do that here.

            currentStoryItemType = "StoryLine";

            //Load Temporary lines
            int temporaryStoryItemCount = temporaryStoryItem.ChildNodes.Count;
            // Every child node is read as a line, so each must be an element with actor and
            // emotion attributes.
            for (int i = 0; i < temporaryStoryItemCount; i++) //storyLines
            {
                XmlNode temporaryStoryLine = temporaryStoryItem.ChildNodes.Item(i);
                Debug.Log("i: " + i + ", current line node: " + temporaryStoryLine.Name);
                Line temporaryLine;
                if (temporaryStoryLine.Attributes["action"] != null)
                {
                    // InnerXml keeps child markup and encodes < and >. Decoding them lets
                    // TextMeshPro rich-text tags written as &lt;b&gt; in the script reach TypeText
                    // as tags.
                    temporaryLine = new Line(temporaryStoryLine.Attributes["actor"].Value, temporaryStoryLine.Attributes["emotion"].Value, temporaryStoryLine.InnerXml.Replace("&lt;", "<").Replace("&gt;", ">"), temporaryStoryLine.Attributes["action"].Value);
                }
                else
                {
                    temporaryLine = new Line(temporaryStoryLine.Attributes["actor"].Value, temporaryStoryLine.Attributes["emotion"].Value, temporaryStoryLine.InnerXml.Replace("&lt;", "<").Replace("&gt;", ">"));
                }
                temporaryStoryLines.Add(temporaryLine);
            }

            // From the second item on, the StoryLine object is kept and only its list reference is
            // set again.
            if (currentStoryLineItem == null)
            {
                currentStoryLineItem = new StoryLine(temporaryStoryLines);
            }
            else
            {
                currentStoryLineItem.AssignNewList(temporaryStoryLines);
            }

            // Starts at the restored line on the first load, otherwise at 0.
            temporaryLineForVariousPurposes = currentStoryLineItem.lines[currentStoryLineIndex];
            ShowNextLine(currentStoryLineItem.lines[currentStoryLineIndex]);
        }
        else if (temporaryStoryItem.Attributes["type"].Value.Equals("Choices"))
        {
            if (placeForInterstitial) { placeForInterstitial = false; } //this doesn't always happen. This is saved through loading saves and so if that happen, boolean is not turned back off. We must do that here.
            currentStoryItemType = "Choices";

            Line tempQuestion;
            // Only the first child is the question; answers are read separately as the answer
            // elements.
            XmlNode questionNode = temporaryStoryItem.ChildNodes.Item(0); //Each choice begins with question
            // Decoded for &lt; and &gt; as story lines are.
            string questionText = questionNode.InnerXml.Replace("&lt;", "<").Replace("&gt;", ">");
            if (questionNode.Attributes["action"] != null)
            {
                tempQuestion = new Line(questionNode.Attributes["actor"].Value, questionNode.Attributes["emotion"].Value, questionText, questionNode.Attributes["action"].Value);
            }
            else
            {
                tempQuestion = new Line(questionNode.Attributes["actor"].Value, questionNode.Attributes["emotion"].Value, questionText);
            }

            if (temporaryAnswers == null)
            {
                temporaryAnswers = new List<Answer>();
            }
            else
            {
                temporaryAnswers.Clear();
            }
            XmlNodeList answersNodeList = temporaryStoryItem.SelectNodes("answer"); //All other nodes are answers
            int answersNodeListCount = answersNodeList.Count;
            for (int i = 0; i < answersNodeListCount; i++)
            {
                XmlNode answerNode = answersNodeList.Item(i);
                // idResponse must parse as an int. The answer text is taken as raw InnerXml, and
                // missing price, thumbnail or action attributes become empty values.
                Answer temporaryAnswer = new Answer(int.Parse(answerNode.Attributes["idResponse"].Value), answerNode.InnerXml, answerNode.Attributes["price"] == null ? string.Empty : answerNode.Attributes["price"].Value, answerNode.Attributes["thumbnail"] == null ? null : (Sprite)Resources.Load("Thumbnails/" + answerNode.Attributes["thumbnail"].Value), answerNode.Attributes["action"] == null ? string.Empty : answerNode.Attributes["action"].Value);
                temporaryAnswers.Add(temporaryAnswer);
            }
            if (currentChoicesItem == null)
            {
                currentChoicesItem = new Choices(tempQuestion, temporaryAnswers);
            }
            else
            {
                currentChoicesItem.question = tempQuestion;
                currentChoicesItem.answers = temporaryAnswers;
            }

            // Actions and SetupCharacter work on temporaryLineForVariousPurposes, so it must be
            // set before ShowNextLine runs.
            temporaryLineForVariousPurposes = tempQuestion;
            ShowNextLine(tempQuestion);
        }
        // Runs after every item type except skipped ones, which return early; SkipStoryItem drops
        // the restored line index for them.
        SavePrefsStoryItem();
        // Cleared only after the first item has fully loaded, so the restored line index and
        // position apply to that item alone.
        if (firstLoad)
        {
            firstLoad = false;
        }
    }

    /// <summary>
    /// Resets per-line flags, stops sounds and runs the line's actions. If any priority action was
    /// recorded, showing the line is queued behind the others so it waits for that chain; otherwise
    /// the line is shown right away.
    /// </summary>
    private void ShowNextLine(Line line)
    {
        Debug.Log("ZOVEM SLEDECI SHOW NEXT LINE, IMAM LI NESTO U STACK OF PRIORITIES: " + stackOfPriorities.Count);
        if (stackOfPriorities.Count > 0)
        {
            Debug.Log("KOJ MOJ IMA: " + stackOfPriorities[0]);
        }
        Debug.Log("ovde je LINE: " + line.text);
        if (activeCharacterIsThinking)
        {
            activeCharacterIsThinking = false;
        }
        if (activeCharacterHideName)
        {
            Debug.Log("SAMO AKO ME OVO NE ZEZNE SLUCAJNO");
            activeCharacterHideName = false;
        }

        // Stopping sounds before HandleActions lets this line's PlaySound actions start fresh.
        SoundManager.Instance.CheckAndStopSounds(); //This stops sounds when new line appears (shifts right to the next node)

        HandleActions(line.action);

        for (int i = 0; i < stackOfPriorities.Count; i++)
        {
            Debug.Log("STACK: " + stackOfPriorities[i]);
        }

        if (stackOfPriorities.Count > 0)
        {
            // Queued last, so it runs after every action that was queued for this line.
            actionStack.Add(ShowNextLineAfterAction);
            parameterStack.Add(string.Empty);
        }
        else
        {
            ShowNextLineAfterAction();
        }
    }

    /// <summary>
    /// For other components to trigger the deferred step; doAction is not cleared here.
    /// </summary>
    public void DoActionIfHaveAny()
    {
        if (doAction != null)
        {
            Debug.Log("STA MI JE ACTION: " + doAction.Method.Name);
            doAction();
        }
    }

    /// <summary>
    /// Parks the current speaker and switches to the narrator, except when the active object is the
    /// SMS or Call phone, which is parked but kept as the reference.
    /// </summary>
    public void OverrideActiveCharacterForMoment()
    {
        if (activeCharacter != null)
        {
            activeCharacter.parent = allCharactersHolder;
            activeCharacter.gameObject.SetActive(false);
        }
        if (activeCharacter && !activeCharacter.name.Contains("SMS") && !activeCharacter.name.Contains("Call"))
        {
            activeCharacter = allCharactersHolder.Find("Character_Narator");
        }
        else if (!activeCharacter)
        {
            activeCharacter = allCharactersHolder.Find("Character_Narator");
        }
    }

    /// <summary>
    /// Places the speaker and starts typing. The first load uses the restored position; later lines
    /// pass Left, which SetupCharacter may override. When a tap or an SMS animation must come
    /// first, typing is stored in doAction instead.
    /// </summary>
    private void ShowNextLineAfterAction(string something = "")
    {
        Debug.Log("SHOW NEXT LINE AFTER ACTION: " + temporaryLineForVariousPurposes.text);
        if (firstLoad)
        {
            SetupCharacter(temporaryLineForVariousPurposes, characterPosition);
        }
        else
        {
            SetupCharacter(temporaryLineForVariousPurposes, Positions.Left);
        }
        // Typing starts now only if neither the SMS tap nor the SMS animation is pending.
        if (!mustClickToContinueActivity && !waitForAnimateSMStexting)
        {
            StartCoroutine(TypeText(temporaryLineForVariousPurposes));
            doAction = null;
            Debug.Log("JEL UJDE OVDE 1");
        }
        else
        {
            temporaryLineForVariousPurposes = temporaryLineForVariousPurposes;
            doAction = TypeTextAction;
            Debug.Log("JEL UJDE OVDE 2");
        }
    }

    /// <summary>
    /// While the SMS animation is still pending, typing is left to SetupSMSparams.
    /// </summary>
    private void TypeTextAction(string something)
    {
        if (!waitForAnimateSMStexting)
        {
            StartCoroutine(TypeText(temporaryLineForVariousPurposes));
        }
    }

    /// <summary>
    /// Swaps in the line's character unless an action already picked one, chooses the position,
    /// binds the text and name targets, handles SMS and call specifics, plays show animations and
    /// starts the emotion change. Characters are compared by StoryCharacter.name, which the SMS and
    /// Call objects take from their actor.
    /// </summary>
    private void SetupCharacter(Line line, Positions position = Positions.Left)
    {
        Debug.Log("DA PROVERIM DA LI SE OVO POZOVE PRVO, a moment: " + momentActive);
        if (activeCharacter != null)
        {
            // The phone objects are renamed to their actor, so consecutive lines from the same
            // sender count as the same character and do not re-animate.
            if (!activeCharacter.GetComponent<StoryCharacter>().name.Equals(line.actor))
            {
                if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
                {
                    // Crossfading over zero time and updating the Animator by zero applies the
                    // default pose before deactivation, so the character reappears in that pose.
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0);
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0);
                }
                activeCharacter.gameObject.SetActive(false);
                activeCharacter.SetParent(allCharactersHolder);
                // An action has already set activeCharacter, so the line's actor lookup is
                // skipped.
                if (!characterSetWithAction)
                {
                    activeCharacter = allCharactersHolder.Find("Character_" + line.actor);
                }
                if (objectForCharacterPosition != null)
                {
                    objectForCharacterPosition.parent.GetComponent<Animator>().Play("Hide", 0, 0);
                }
                // A new speaker means the holder must play Show and the position may swap.
                shouldAnimateCharacter = true;
            }
            else
            {
                shouldAnimateCharacter = false;
            }
        }
        else
        {
            activeCharacter = allCharactersHolder.Find("Character_" + line.actor);
            shouldAnimateCharacter = true;
        }

        if (activeCharacter == null || (momentActive && !smsActive && phoneCallActive == 0)) //Nista od ovoga se nece desiti ako se zove SMS ili PhoneCall - treba da sacuvam aktivni karakter, nema potrebe da ga mrdam sa glavne scene
        {
            // Kept when the narrator already speaks the moment's previous line, as it is then not
            // in allCharactersHolder.
            activeCharacter = allCharactersHolder.Find("Character_Narator") ?? activeCharacter;
        }
        // The narrator and every SMS line always use the middle holder.
        if (activeCharacter.GetComponent<StoryCharacter>().name.Contains("Narator") || smsActive)
        {
            characterPosition = Positions.Middle;
        }
        else if (GlobalVariables.pingPongCharacterPositions)
        {
            // Ping-pong example: speaker A on the left, then a different speaker B moves to the
            // right, a further line from B stays on the right, and a line after a middle speaker
            // always goes to the left.
            if (!dontChangeCharacterPositionFirstTime)
            {
                if (characterPosition == Positions.Left && shouldAnimateCharacter)
                {
                    characterPosition = Positions.Right;
                }
                else if (characterPosition == Positions.Right && shouldAnimateCharacter)
                {
                    characterPosition = Positions.Left;
                }
                else if (characterPosition == Positions.Middle)
                {
                    characterPosition = Positions.Left;
                }
            }
            else
            {
                // The first placement takes the given position without swapping.
                dontChangeCharacterPositionFirstTime = false;
                characterPosition = position;
            }
        }
        else
        {
            characterPosition = position;
        }
        switch (characterPosition)
        {
            case Positions.Left:
                objectForCharacterPosition = leftCharacterHolder.transform;
                // The choices holder follows the position only while a Choices item is shown.
                if (currentStoryItemType.Equals("Choices"))
                {
                    activeChoiceHolder = leftCharacterChoicesHolder;
                }
                nameForActiveCharacter = leftCharacterNameHolder;
                // The other side is set to 0, so a later line there counts as a type change and
                // hides the old bubble.
                lastMessageType_left = SetupMessageType(lastMessageType_left, leftCharacterCloudText, leftCharacterText);
                lastMessageType_right = 0;
                break;
            case Positions.Right:
                objectForCharacterPosition = rightCharacterHolder.transform;
                if (currentStoryItemType.Equals("Choices"))
                {
                    activeChoiceHolder = rightCharacterChoicesHolder;
                }
                nameForActiveCharacter = rightCharacterNameHolder;
                lastMessageType_right = SetupMessageType(lastMessageType_right, rightCharacterCloudText, rightCharacterText);
                lastMessageType_left = 0;
                break;
            case Positions.Middle:
                objectForCharacterPosition = middleCharacterHolder.transform;
                if (currentStoryItemType.Equals("Choices"))
                {
                    activeChoiceHolder = middleCharacterChoicesHolder;
                }
                // A same-speaker line in the middle after a middle line keeps its bubble without
                // animating; anything else hides the old text and animates again.
                if (lastMessageType_left == 0 && lastMessageType_right == 0 && !shouldAnimateCharacter)
                {
                    shouldAnimateMessageType = false;
                }
                else
                {
                    lastMessageType_left = lastMessageType_right = 0;
                    shouldAnimateMessageType = true;
                    if (textForActiveCharacter != null)
                    {
                        if (!textForActiveCharacter.text.Equals(string.Empty) && textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
                        {
                            textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0);
                        }
                    }
                }
                nameForActiveCharacter = middleCharacterNameHolder;
                textForActiveCharacter = middleCharacterText;
                break;
        }

        // Reparents to the holder, applies the character's own scale and zeroes its anchored
        // position so it sits exactly on the holder.
        activeCharacter.SetParent(objectForCharacterPosition);
        activeCharacter.localScale = activeCharacter.GetComponent<StoryCharacter>().scaleOnScene;
        activeCharacter.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
        if (!activeCharacter.gameObject.activeSelf)
        {
            // With naratorHasNoCharacter set, the narrator object stays hidden and only its bubble
            // is shown.
            if (!(activeCharacter.GetComponent<StoryCharacter>().name.Equals("Narator") && GlobalVariables.naratorHasNoCharacter))
            {
                activeCharacter.gameObject.SetActive(true);
            }
        }
        // For SMS, text and name go into the phone object instead of the position holders.
        if (smsActive)
        {
            textForActiveCharacter = activeCharacter.Find("AnimationHolder/PhoneHolder/IncomingMessageHolder/SMSBackground/Text").GetComponent<TextMeshProUGUI>();
            nameForActiveCharacter = activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/Name").GetComponent<TextMeshProUGUI>();
            // A sender change inside a running SMS replays WriteSMS; a first message plays
            // IncomingSMS or WriteSMS according to firstSMStype and resets it to 0. Otherwise no
            // animation plays, so the wait flag is cleared here.
            if (animateCharacterSMS)
            {
                activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Play("WriteSMS", 0, 0);
            }
            else
            {
                if (firstSMStype == 1)
                {
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Play("IncomingSMS", 0, 0);
                    firstSMStype = 0;
                }
                else if (firstSMStype == 2)
                {
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Play("WriteSMS", 0, 0);
                    firstSMStype = 0;
                }
                else
                {
                    waitForAnimateSMStexting = false;
                }
            }
        }
        else if (phoneCallActive > 0)
        {
            // The call screen's name label follows the same hidden, "Me" and translation rules as
            // the bubble name.
            if (activeCharacterHideName)
            {
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/Name").GetComponent<TextMeshProUGUI>().text = hiddenName;
            }
            else if (line.actor.Equals("Me"))
            {
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/Name").GetComponent<TextMeshProUGUI>().text = mainActorCustomName;
            }
            else
            {
                // Uses temporaryLineForVariousPurposes, which is the line passed in on every
                // normal call. An actor missing from the name list shows its raw script name.
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/Name").GetComponent<TextMeshProUGUI>().text = GetIndexOfActorName(temporaryLineForVariousPurposes.actor) != -1 ? actorTranslations[GetIndexOfActorName(temporaryLineForVariousPurposes.actor)] : temporaryLineForVariousPurposes.actor;
            }
            // Renaming the Call object to the actor makes the next line from the same caller count
            // as the same character.
            activeCharacter.GetComponent<StoryCharacter>().name = temporaryLineForVariousPurposes.actor;
            if (phoneCallActive == 1)
            {
                activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Play("PhoneRingStart", 0, 0);
            }
            else if (phoneCallActive == 2)
            {
                activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Play("PhoneTalking", 0, 0);
            }
        }

        Debug.Log("WAIT FOR ANIMATE SMS TEXTING: " + waitForAnimateSMStexting);
        // While waiting for the SMS animation the name is written later, by SetupSMSparams.
        if (!waitForAnimateSMStexting)
        { 
            Debug.Log("JEL ME ZAJEBAVAS");
            if (activeCharacterHideName)
            {
                Debug.Log("DA, IZGLEDA TAKO");
                nameForActiveCharacter.text = hiddenName;
            }
            else
            {
                Debug.Log("MA KAKVI TAMAN POSLA");
                if (line.actor.Equals("Me"))
                {
                    nameForActiveCharacter.text = mainActorCustomName;
                }
                else
                {
                    nameForActiveCharacter.text = GetIndexOfActorName(line.actor) != -1 ? actorTranslations[GetIndexOfActorName(line.actor)] : line.actor;
                }
            }
        }

        // The override also sets shouldAnimateCharacter, so the text branch below treats this as a
        // new speaker.
        if (animateCharacterOverride)
        {
            animateCharacterOverride = false;
            shouldAnimateCharacter = true;
            objectForCharacterPosition.parent.GetComponent<Animator>().Play("Show", 0, 0);
        }
        else if (shouldAnimateCharacter)
        {
            objectForCharacterPosition.parent.GetComponent<Animator>().Play("Show", 0, 0);
        }

        Debug.Log("STIZAC DOVDE 1");
        // Bubble cases in order: text after an empty line's tap button plays ShowText; a new
        // speaker or bubble type plays ShowText, or only the tap button for empty text; the same
        // speaker with empty text hides the text and shows the button; the first text after that
        // plays ShowText again.
        if (animateMessageOverride && line.text.Length > 0)
        {
            Debug.Log("STIZAC DOVDE 2");
            animateMessageOverride = false;
            if (textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
            {
                Debug.Log("STIZAC DOVDE 3");
                textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("ShowText", 0, 0);
            }
        }
        else
        {
            if ((shouldAnimateMessageType || shouldAnimateCharacter) && !smsActive)
            {
                Debug.Log("STIZAC DOVDE 4");
                if (line.text.Length > 0)
                {

                    Debug.Log("STIZAC DOVDE 5");
                    textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("ShowText", 0, 0);
                }
                else
                {
                    Debug.Log("STIZAC DOVDE 6");
                    textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("ShowOnlyTapButton", 0, 0);
                    animateMessageOverride = true;
                }
            }
            else if (!shouldAnimateCharacter && line.text.Length == 0)
            {
                Debug.Log("ULAZIVAC !!!!!!!!!!!! 111111");
                textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0);
                textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("ShowOnlyTapButton", 0, 0);
                forceShowTextAfterEmptyLine = true;
            }
            else if (forceShowTextAfterEmptyLine && !shouldAnimateCharacter)
            {
                forceShowTextAfterEmptyLine = false;
                textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("ShowText", 0, 0);
            }
        }

        Debug.Log("STIZAC DOVDE 8");
        // Emotions apply only to real characters, not to the narrator, SMS or calls. A change
        // first resets the face to neutral, then sets the new value 0.45 s later through
        // SetNewEmotion, and taps wait meanwhile.
        if (!activeCharacter.name.Contains("Narator") && !smsActive && phoneCallActive == 0)
        {
            if (!currentEmotion.ToString().Equals(line.emotion.ToLowerInvariant()) || shouldAnimateCharacter)
            {
                waitForEmotion = true;
                activeCharacter.GetChild(0).GetComponent<Animator>().SetInteger("Emotion", (int)ListOfEmotions.neutral);
                activeCharacter.GetChild(0).GetComponent<Animator>().Play("neutral", 1, 0);
                currentEmotion = GetEmotionID(line.emotion.ToLowerInvariant());
                Invoke("SetNewEmotion", 0.45f);
            }
            else
            {
                waitForEmotion = false;
            }
        }
        else
        {
            waitForEmotion = false;
        }
        // The action's choice of character applies to this line only.
        if (characterSetWithAction)
        {
            characterSetWithAction = false;
        }

        //Ovo je fix za sms. Ja ako menjam karaktere, moram da im damn ime tako da se ne buni u rasponu od posla
        if (smsActive && activeCharacter.GetComponent<StoryCharacter>().name.Equals("SMS"))
        {
            activeCharacter.GetComponent<StoryCharacter>().name = temporaryLineForVariousPurposes.actor;
        }
    }


    /// <summary>
    /// Called by Invoke after the neutral reset; writes the target emotion as the Animator's
    /// Emotion integer.
    /// </summary>
    private void SetNewEmotion()
    {
        activeCharacter.GetChild(0).GetComponent<Animator>().SetInteger("Emotion", (int)currentEmotion);
    }

    /// <summary>
    /// Public so it can be called from outside this class; it releases the tap block set when an
    /// emotion change starts.
    /// </summary>
    public void FinishWaitForEmotion()
    {
        waitForEmotion = false;
    }

    /// <summary>
    /// Public hook that ends the SMS animation wait, writes the sender's name and thumbnail and
    /// starts typing the current line.
    /// </summary>
    public void SetupSMSparams()
    {
        waitForAnimateSMStexting = false;
        if (activeCharacterHideName)
        {
            nameForActiveCharacter.text = hiddenName;
        }
        else if (temporaryLineForVariousPurposes.actor.Equals("Me"))
        {
            nameForActiveCharacter.text = mainActorCustomName;
        }
        else
        {
            // Missing translations show the raw script name.
            nameForActiveCharacter.text = GetIndexOfActorName(temporaryLineForVariousPurposes.actor) != -1 ? actorTranslations[GetIndexOfActorName(temporaryLineForVariousPurposes.actor)] : temporaryLineForVariousPurposes.actor;
        }

        activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").GetComponent<Image>().sprite = FindThumbnail(temporaryLineForVariousPurposes.actor);
        Debug.Log("KAD TACNO DODJE DOVDE??????");
        StartCoroutine(TypeText(temporaryLineForVariousPurposes));
    }

    /// <summary>
    /// Expects a lowercased name; any name not listed stays neutral.
    /// </summary>
    private ListOfEmotions GetEmotionID(string emotion)
    {
        ListOfEmotions newEmotion = ListOfEmotions.neutral;
        switch (emotion)
        {
            case "confused":
                newEmotion = ListOfEmotions.confused;
                break;
            case "angry":
                newEmotion = ListOfEmotions.angry;
                break;
            case "annoyed":
                newEmotion = ListOfEmotions.annoyed;
                break;
            case "sad":
                newEmotion = ListOfEmotions.sad;
                break;
            case "smirking":
                newEmotion = ListOfEmotions.smirking;
                break;
            case "worried":
                newEmotion = ListOfEmotions.worried;
                break;
            case "surprised":
                newEmotion = ListOfEmotions.surprised;
                break;
            case "happy":
                newEmotion = ListOfEmotions.happy;
                break;
        }
        return newEmotion;
    }

    /// <summary>
    /// Chooses speech text or thought cloud for one side and returns that side's new bubble type.
    /// For example, going from speech (1) to a Thinking line returns 2, hides the old speech text
    /// and points textForActiveCharacter at the cloud. With -1 nothing is hidden, since nothing is
    /// shown yet.
    /// </summary>
    private int SetupMessageType(int lastMessageType, TextMeshProUGUI characterCloudText, TextMeshProUGUI characterText)
    {
        if (activeCharacterIsThinking)
        {
            if (lastMessageType == 2)
            {
                shouldAnimateMessageType = false;
            }
            else
            {
                if (lastMessageType != -1 && !textForActiveCharacter.text.Equals(string.Empty))
                {
                    Debug.Log("ULAZIVAC !!!!!!!!!!!! 22222");
                    if (textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
                    {
                        textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0);
                    }
                }
                lastMessageType = 2;
                shouldAnimateMessageType = true;
            }
            textForActiveCharacter = characterCloudText;
        }
        else
        {
            if (lastMessageType == 1)
            {
                shouldAnimateMessageType = false;
            }
            else
            {
                if (lastMessageType != -1 && !textForActiveCharacter.text.Equals(string.Empty))
                {
                    Debug.Log("ULAZIVAC !!!!!!!!!!!! 33333");
                    if (textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
                    {
                        textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0);
                    }
                }
                lastMessageType = 1;
                shouldAnimateMessageType = true;
            }
            textForActiveCharacter = characterText;
        }

        return lastMessageType;
    }

    /// <summary>
    /// Drops whatever was still queued from the previous line, splits the new action string, closes
    /// an SMS or call that this line no longer continues, then sorts and runs the actions.
    /// </summary>
    private void HandleActions(string action) //Handle all actions (except choice ones, they are handled in ChoiceButton)
    {
        if (stackOfPriorities.Count > 0)
        {
            stackOfPriorities.Clear();
        }
        if (actionStack.Count > 0)
        {
            actionStack.Clear(); //obrisi sve element
        }
        if (parameterStack.Count > 0)
        {
            parameterStack.Clear();
        }

        if (!action.Equals(string.Empty))
        {
            if (temporaryActions != null)
            {
                temporaryActions.Clear();
            }
            // For example, "ChangeBg_park#PlaySound_door" gives two entries; values stay attached
            // after their '_'.
            temporaryActions = action.Split('#').ToList();
            // A line without an Sms, SmsMe or HiddenSms action ends the SMS view, and one without
            // PhoneCall or PhoneTalking ends the call. Both are skipped while a choice response is
            // being handled, so an answer's action does not close the phone. The object's name
            // goes back to its placeholder.
            if (!temporaryActions.Contains("Sms") && !temporaryActions.Contains("SmsMe") && !temporaryActions.Contains("HiddenSms") && smsActive && activeCharacter != null)
            {
                if (!responseSelected)
                {
                    activeCharacter.GetComponent<StoryCharacter>().name = "SMS";
                    Debug.Log("SMS FALSE OVDE 1");
                    smsActive = false;
                }
            }
            else if (!temporaryActions.Contains("PhoneCall") && !temporaryActions.Contains("PhoneTalking") && phoneCallActive > 0)
            {
                if (!responseSelected)
                {
                    activeCharacter.GetComponent<StoryCharacter>().name = "Call";
                    phoneCallActive = 0;
                }
            }
            else if (!temporaryActions.Contains("PhoneCall") && Calendar.animating)
            {
                Calendar.animating = false;
            }
            SortActionsByPriority();
            ExecuteActions();
        }
        else
        {
            if (smsActive && activeCharacter != null)
            {
                if (!responseSelected)
                {
                    activeCharacter.GetComponent<StoryCharacter>().name = "SMS";
                    Debug.Log("SMS FALSE OVDE 2");
                    smsActive = false;
                }
            }
            else if (phoneCallActive > 0)
            {
                if (!responseSelected)
                {
                    activeCharacter.GetComponent<StoryCharacter>().name = "Call";
                    phoneCallActive = 0;
                }
            }
            else if (temporaryActions != null && !temporaryActions.Contains("PhoneCall") && Calendar.animating)
            {
                Calendar.animating = false;
            }
        }
    }

    /// <summary>
    /// Splits each entry at '_' into a name and a value and dispatches it. A priority action is
    /// queued when the last recorded priority is lower than its own, otherwise it runs now; either
    /// way its priority is recorded. Other actions use NotPriority, so they are queued whenever any
    /// priority was recorded.
    /// </summary>
    private void ExecuteActions()
    {
        string actionName = string.Empty;
        string temporaryActionValue = string.Empty;

        for (int i = 0; i < temporaryActions.Count; i++) //Execution by order
        {
            if (temporaryActions[i].Contains("_"))
            {
                actionName = temporaryActions[i].Split('_')[0];
                // Only the first '_' separates name from value: "AnimatedMomentPlayAnimation_a_b"
                // gives the value "a_b", which that case splits again.
                temporaryActionValue = temporaryActions[i].Split('_').Length == 2 ? temporaryActions[i].Split('_')[1] : temporaryActions[i].Substring(temporaryActions[i].IndexOf('_') + 1);
            }
            else
            {
                actionName = temporaryActions[i];
            }
            if (actionName != null)
            {
                switch (actionName)
                {
                    // Condition actions always run at once, never queued, so they apply before any
                    // item that tests them.
                    case "SetCondition":
                        AddCondition(temporaryActionValue);
                        break;

                    case "ClearConditions":
                        ClearAllConditions();
                        break;

                    case "ClearCondition":
                        RemoveCondition(temporaryActionValue);
                        break;

                    case "ChangeBg":
                        // Example: "MomentEnd#ChangeBg_x" records MomentEnd (0) first; since 0 <
                        // 2, ChangeBg is queued and waits for the moment to finish.
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.ChangeBg)
                        {
                            actionStack.Add(ChangeBgAction);
                            parameterStack.Add(temporaryActionValue);
                            stackOfPriorities.Add((int)ActionPriorities.ChangeBg);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.ChangeBg);
                            ChangeBgAction(temporaryActionValue);
                        }
                        break;
                    case "ClockOnly":
                    // NotPriority (10) is above every other value, so any recorded priority makes
                    // these wait in the queue.
                    case "ClockWithText":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(ClockAction);
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            ClockAction();
                        }
                        break;
                    case "CalendarOnly":
                    case "CalendarWithText":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(CalendarAction);
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            CalendarAction();
                        }
                        break;
                    case "Sms":
                        // This branch queues without recording; SmsAction records the Sms priority
                        // itself when it opens the phone.
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.Sms)
                        {
                            actionStack.Add(SmsAction);
                            parameterStack.Add(string.Empty);
                            Debug.Log("NAKON TOGA SE OVO DESILO SMS, stack of priorities count: " + stackOfPriorities.Count + ", [0] je: " + stackOfPriorities[0]);
                        }
                        else
                        {
                            SmsAction();
                        }
                        break;
                    case "SmsMe":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(SmsMeAction);
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            SmsMeAction();
                        }
                        break;
                    case "Selfie":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.Selfie)
                        {
                            actionStack.Add(SelfieAction);
                            parameterStack.Add(string.Empty);
                            stackOfPriorities.Add((int)ActionPriorities.Selfie);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.Selfie);
                            SelfieAction();
                        }
                        break;
                    case "PhoneCall":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(PhoneCallAction);
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            PhoneCallAction();
                        }
                        break;
                    case "PhoneCallMe":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(PhoneCallMeAction);
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            PhoneCallMeAction();
                        }
                        break;
                    case "PhoneTalking":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(PhoneTalkingAction);
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            PhoneTalkingAction();
                        }
                        break;
                    // Needs no queue: it only flags the coming SetupCharacter to use the cloud.
                    case "Thinking":
                        activeCharacterIsThinking = true;
                        break;
                    case "DressUpOutfit":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(DressUpOutfitAction);
                            parameterStack.Add(temporaryActionValue);
                        }
                        else
                        {
                            DressUpOutfitAction(temporaryActionValue);
                        }
                        break;
                    case "DressUpHair":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(DressUpHairAction);
                            parameterStack.Add(temporaryActionValue);
                        }
                        else
                        {
                            DressUpHairAction(temporaryActionValue);
                        }
                        break;
                    case "DressUpAll":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(DressUpAllAction);
                            parameterStack.Add(temporaryActionValue);
                        }
                        else
                        {
                            DressUpAllAction(temporaryActionValue);
                        }
                        break;
                    case "HideName":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.HideName)
                        {
                            // Setting the flag needs no animation, so the next queued step is
                            // released after 0.05 s.
                            actionStack.Add((String a) => { activeCharacterHideName = true; Invoke("CheckAndExecuteAction", 0.05f); });
                            parameterStack.Add(string.Empty);
                            stackOfPriorities.Add((int)ActionPriorities.HideName);
                        }
                        else
                        {
                            activeCharacterHideName = true;
                            stackOfPriorities.Add((int)ActionPriorities.HideName);
                            Invoke("CheckAndExecuteAction", 0.05f);
                        }

                        break;
                    case "MemoryStart":
                        // The grayscale switch releases the queue itself after 0.05 s, which is
                        // why it is recorded as a priority.
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.Memory)
                        {
                            Debug.Log("STA SAD KOJ MOJ OVDE 1");
                            actionStack.Add(MemoryStartAction);
                            parameterStack.Add(string.Empty);
                            stackOfPriorities.Add((int)ActionPriorities.Memory);
                        }
                        else
                        {
                            Debug.Log("STA SAD KOJ MOJ OVDE 2");
                            stackOfPriorities.Add((int)ActionPriorities.Memory);
                            MemoryStartAction();
                        }
                        break;
                    case "MemoryEnd":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.Memory)
                        {
                            actionStack.Add(MemoryEndAction);
                            parameterStack.Add(string.Empty);
                            stackOfPriorities.Add((int)ActionPriorities.Memory);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.Memory);
                            MemoryEndAction();
                        }
                        break;
                    case "HiddenSms":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.Sms)
                        {
                            actionStack.Add(HiddenSmsAction);
                            parameterStack.Add(string.Empty);
                            Debug.Log("HIDDEN SMS 0.5");
                        }
                        else
                        {
                            Debug.Log("HIDDEN SMS 0.51");
                            HiddenSmsAction();
                        }
                        break;
                    case "ShakeScreen":
                        // Plays only if the parent has an Animator.
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(string.Empty);
                            actionStack.Add((string a) => { if (transform.parent.GetComponent<Animator>() != null) { transform.parent.GetComponent<Animator>().Play("ShakeScreen", 0, 0); } } );
                        }
                        else
                        {
                            if (transform.parent.GetComponent<Animator>() != null)
                            {
                                transform.parent.GetComponent<Animator>().Play("ShakeScreen", 0, 0);
                            }
                        }
                        break;
                    case "ChangePlayerName":
                        // The popup pauses the story until PlayerNameChangedCoroutine resumes it.
                        // When the popup is missing and the action runs at once, no priority is
                        // recorded.
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.ChangePlayerName)
                        {
                            parameterStack.Add(string.Empty);
                            actionStack.Add((string a) => 
                            {
                                if (transform.parent.Find("PopUps/PopUpEnterCharacterName") != null)
                                {
                                    animationForActionIsActive = true;
                                    transform.parent.GetComponent<MenuManager>().ShowPopUpMenu("PopUpEnterCharacterName");
                                }
                            });
                            stackOfPriorities.Add((int)ActionPriorities.ChangePlayerName);
                        }
                        else
                        {
                            if (transform.parent.Find("PopUps/PopUpEnterCharacterName") != null)
                            {
                                animationForActionIsActive = true;
                                transform.parent.GetComponent<MenuManager>().ShowPopUpMenu("PopUpEnterCharacterName");
                                stackOfPriorities.Add((int)ActionPriorities.ChangePlayerName);
                            }
                        }
                        break;
                    case "GlassesOff":
                        // Glasses always apply to the "Me" character, whether it is on stage or
                        // parked.
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count -1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(string.Empty);
                            actionStack.Add((string a) => { if (activeCharacter.GetComponent<StoryCharacter>().name.Equals("Me")) { activeCharacter.GetComponent<StoryCharacter>().ToggleGlasses(false); } else { allCharactersHolder.Find("Character_Me").GetComponent<StoryCharacter>().ToggleGlasses(false); } });
                        }
                        else
                        {
                            if (activeCharacter.GetComponent<StoryCharacter>().name.Equals("Me"))
                            {
                                activeCharacter.GetComponent<StoryCharacter>().ToggleGlasses(false);
                            }
                            else
                            {
                                allCharactersHolder.Find("Character_Me").GetComponent<StoryCharacter>().ToggleGlasses(false);
                            }
                        }
                        break;
                    case "GlassesOn":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(string.Empty);
                            actionStack.Add((string a) => { if (activeCharacter.GetComponent<StoryCharacter>().name.Equals("Me")) { activeCharacter.GetComponent<StoryCharacter>().ToggleGlasses(true); } else { allCharactersHolder.Find("Character_Me").GetComponent<StoryCharacter>().ToggleGlasses(true); } });
                        }
                        else
                        {
                            if (activeCharacter.GetComponent<StoryCharacter>().name.Equals("Me"))
                            {
                                activeCharacter.GetComponent<StoryCharacter>().ToggleGlasses(true);
                            }
                            else
                            {
                                allCharactersHolder.Find("Character_Me").GetComponent<StoryCharacter>().ToggleGlasses(true);
                            }
                        }
                        break;
                    case "PlaySound":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            Debug.Log("PLAY SOUND DODAT SAD");
                            // The value is queued next to the sound call so the delegate gets this
                            // entry's value when it runs.
                            parameterStack.Add(temporaryActionValue);
                            // The anonymous methods use the value queued for them, which
                            // CheckAndExecuteAction hands them from parameterStack.
                            actionStack.Add(delegate (string a) { SoundManagerChapters.Instance.PlaySound(a); });
                        }
                        else
                        {
                            SoundManagerChapters.Instance.PlaySound(temporaryActionValue);
                        }
                        break;
                    case "PlaySoundLoop":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(temporaryActionValue);
                            actionStack.Add(delegate (string a) { SoundManagerChapters.Instance.PlaySoundLoop(a); });
                        }
                        else
                        {
                            SoundManagerChapters.Instance.PlaySoundLoop(temporaryActionValue);
                        }
                        break;
                    case "StopSound":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(temporaryActionValue);
                            actionStack.Add(delegate (string a) { SoundManagerChapters.Instance.StopSound(a); });
                        }
                        else
                        {
                            SoundManagerChapters.Instance.StopSound(temporaryActionValue);
                        }
                        break;
                    case "StopBackgroundMusic":
                        // Music control always runs at once.
                        SoundManagerChapters.Instance.StopBgMusic();
                        break;
                    case "PlayBackgroundMusic":
                        SoundManagerChapters.Instance.PlayBgMusic();
                        break;
                    case "ParticlePlayFront":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(temporaryActionValue);
                            actionStack.Add(delegate (string a) { ChapterParticles.Instance.PlayParticle(a, "ParticlesFront"); });
                        }
                        else
                        {
                            ChapterParticles.Instance.PlayParticle(temporaryActionValue, "ParticlesFront");
                        }
                        break;
                    case "ParticlePlayBack":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(temporaryActionValue);
                            actionStack.Add(delegate (string a) { ChapterParticles.Instance.PlayParticle(a, "ParticlesBack"); });
                        }
                        else
                        {
                            ChapterParticles.Instance.PlayParticle(temporaryActionValue, "ParticlesBack");
                        }
                        break;
                    case "ParticlePlayLoopFront":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(temporaryActionValue);
                            actionStack.Add(delegate (string a) { ChapterParticles.Instance.PlayParticle(a, "ParticlesFront", true); });
                        }
                        else
                        {
                            ChapterParticles.Instance.PlayParticle(temporaryActionValue, "ParticlesFront", true);
                        }
                        break;
                    case "ParticlePlayLoopBack":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(temporaryActionValue);
                            actionStack.Add(delegate (string a) { ChapterParticles.Instance.PlayParticle(a, "ParticlesBack", true); });
                        }
                        else
                        {
                            ChapterParticles.Instance.PlayParticle(temporaryActionValue, "ParticlesBack", true);
                        }
                        break;
                    case "ParticleStop":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(temporaryActionValue);
                            actionStack.Add(delegate (string a) { ChapterParticles.Instance.StopParticle(a); });
                        }
                        else
                        {
                            ChapterParticles.Instance.StopParticle(temporaryActionValue);
                        }
                        break;
                    case "ParticleStopLoop":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(temporaryActionValue);
                            actionStack.Add(delegate (string a) { ChapterParticles.Instance.StopParticle(a, true); });
                        }
                        else
                        {
                            ChapterParticles.Instance.StopParticle(temporaryActionValue, true);
                        }
                        break;
                    case "MomentStart":
                        // The moment handler takes over the stage; characterSetWithAction and
                        // momentActive make the next lines speak through the narrator.
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.MomentStart)
                        {
                            Debug.Log("DODAOOOOOOOO MOMENT START");
                            parameterStack.Add(temporaryActionValue);
                            actionStack.Add(MomentStartAction);
                            stackOfPriorities.Add((int)ActionPriorities.MomentStart);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.MomentStart);
                            MomentStartAction(temporaryActionValue);
                        }
                        break;
                    case "MomentEnd":
                        // Always runs at once. Since sorting puts it first, its priority 0 makes
                        // every later priority action on the line wait for the moment to close.
                        animationForActionIsActive = true;
                        momentActive = false;
                        if (textForActiveCharacter != null)
                        {
                            if (!textForActiveCharacter.text.Equals(string.Empty) && textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
                            {
                                textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0);
                            }
                        }
                        if (objectForCharacterPosition != null)
                        {
                            objectForCharacterPosition.parent.GetComponent<Animator>().Play("Hide", 0, 0);
                        }
                        lastMessageType_left = lastMessageType_right = -1;
                        textForActiveCharacter = null;

                        stackOfPriorities.Add((int)ActionPriorities.MomentEnd);
                        MomentsHandler.Instance.EndMomentStatic(temporaryActionValue);
                        break;
                    case "AnimatedMomentStart":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.MomentStart)
                        {
                            parameterStack.Add(temporaryActionValue);
                            actionStack.Add(AnimatedMomentStartAction);
                            stackOfPriorities.Add((int)ActionPriorities.MomentStart);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.MomentStart);
                            AnimatedMomentStartAction(temporaryActionValue);
                        }
                        break;
                    case "AnimatedMomentEnd":
                        animationForActionIsActive = true;
                        momentActive = false;
                        if (textForActiveCharacter != null)
                        {
                            if (!textForActiveCharacter.text.Equals(string.Empty) && textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
                            {
                                textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0);
                            }
                        }
                        if (objectForCharacterPosition != null)
                        {
                            objectForCharacterPosition.parent.GetComponent<Animator>().Play("Hide", 0, 0);
                        }
                        lastMessageType_left = lastMessageType_right = -1;
                        textForActiveCharacter = null;

                        stackOfPriorities.Add((int)ActionPriorities.MomentEnd);
                        Debug.Log("POZVANO MOMENTA ANIMATED END");
                        MomentsHandler.Instance.EndMomentAnimated(temporaryActionValue);
                        break;
                    case "AnimatedMomentPlayAnimation":
                        // The value must split into exactly two parts on '_'; anything else does
                        // nothing.
                        string[] dataFromMomentPlayAnimation = temporaryActionValue.Split('_');
                        if (dataFromMomentPlayAnimation.Length == 2)
                        {
                            MomentsHandler.Instance.AnimatedMomentPlayAnimation(dataFromMomentPlayAnimation[0], dataFromMomentPlayAnimation[1]);
                        }
                        break;
                    case "AnimatedMomentPlayAnimationFirst":
                        // Queued like a moment start, so it waits for actions of higher priority.
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.MomentStart)
                        {
                            parameterStack.Add(temporaryActionValue);
                            actionStack.Add((String a) => { 
                                string[] dataFromMomentPlayAnimation2 = a.Split('_');
                                if (dataFromMomentPlayAnimation2.Length == 2)
                                {
                                    MomentsHandler.Instance.AnimatedMomentPlayAnimation(dataFromMomentPlayAnimation2[0], dataFromMomentPlayAnimation2[1]);
                                }
                            });
                            stackOfPriorities.Add((int)ActionPriorities.MomentStart);
                        }
                        else
                        {
                            Debug.Log("OVO SE DESILO OVDE PRVO");
                            stackOfPriorities.Add((int)ActionPriorities.MomentStart);
                            string[] dataFromMomentPlayAnimation2 = temporaryActionValue.Split('_');
                            if (dataFromMomentPlayAnimation2.Length == 2)
                            {
                                MomentsHandler.Instance.AnimatedMomentPlayAnimation(dataFromMomentPlayAnimation2[0], dataFromMomentPlayAnimation2[1]);
                            }
                        }
                        break;
                        
                    // Action names without a case, like this one, fall through the switch with no
                    // effect.
                    case "DEFINISI_OSTALE_AKCIJE":
                        break;
                }
            }
        }
    }

    /// <summary>
    /// For each priority in enum order, moves every entry whose lowercased text contains that name
    /// to the front. ["PlaySound_a","Sms","ChangeBg_b"] becomes ["ChangeBg_b","Sms","PlaySound_a"].
    /// Matching is by substring over the whole entry, value included, so SmsMe and HiddenSms sort
    /// as Sms and AnimatedMomentEnd as MomentEnd.
    /// </summary>
    private void SortActionsByPriority()
    {
        Debug.Log("count od priorities: " + stackOfPriorities.Count);
        Array priorities = Enum.GetValues(typeof(ActionPriorities));
        int sortedCount = 0;
        for (int i = 0; i < priorities.Length; i++)
        {
            for (int j = sortedCount; j < temporaryActions.Count; j++)
            {
                if (temporaryActions[j].ToLowerInvariant().Contains(priorities.GetValue(i).ToString().ToLowerInvariant()))
                {
                    string swapAction = temporaryActions[sortedCount];
                    temporaryActions[sortedCount] = temporaryActions[j];
                    temporaryActions[j] = swapAction;
                    sortedCount++;
                }
            }
        }
    }

    /// <summary>
    /// Types the line one visible character per delay and writes tags between '&lt;' and '&gt;' in
    /// one step, so TextMeshPro never shows a half tag. In "Hi &lt;b&gt;you&lt;/b&gt;", H, i, the
    /// space, y, o and u each wait, while "&lt;b&gt;" and "&lt;/b&gt;" appear at once. The
    /// placeholder replacement changes the Line object itself.
    /// </summary>
    IEnumerator TypeText(Line line)
    {
        line.text = line.text.Replace("****", mainActorCustomName);
        textForActiveCharacter.text = string.Empty;
        bool dontShowCharacter = false;
        string invisibleText = string.Empty; //ovde skupljam sva slova od '<' do '>'
        // Animator layer 2 gets full weight while typing and zero after, except for thinking lines
        // and special actor types.
        if (!activeCharacterIsThinking && activeCharacter.GetChild(0).GetComponent<Animator>() != null && !activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
        {
            activeCharacter.GetChild(0).GetComponent<Animator>().SetLayerWeight(2, 1);
        }

        for (int i = 0; i < line.text.Length; i++)
        {
            if (!showFullMessage)
            {
                // The '<' itself falls through to the collecting branch below.
                if (line.text[i] == '<') //Ovo je za precice
                {
                    dontShowCharacter = true;
                }
                else if (line.text[i] == '>')  //Ovo je za precice
                {
                    invisibleText += line.text[i];
                    textForActiveCharacter.text += invisibleText;
                    invisibleText = string.Empty;
                    dontShowCharacter = false;
                    continue;
                }

                if (!dontShowCharacter) //Ovo je za precice
                {
                    textForActiveCharacter.text += line.text[i];
                    yield return new WaitForSeconds(Time.deltaTime * typingTextDuration);
                }
                else
                {
                    invisibleText += line.text[i];
                }
            }
            else
            {
                if (!activeCharacterIsThinking && activeCharacter.GetChild(0).GetComponent<Animator>() != null && !activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
                {
                    activeCharacter.GetChild(0).GetComponent<Animator>().SetLayerWeight(2, 0);
                }
                // A tap skips the rest; the full text is written after the loop either way.
                break;
            }
        }
        if (!activeCharacterIsThinking && activeCharacter.GetChild(0).GetComponent<Animator>() != null && !activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
        {
            activeCharacter.GetChild(0).GetComponent<Animator>().SetLayerWeight(2, 0);
        }
        textForActiveCharacter.text = line.text;
        showFullMessage = false;
        // The index moves on only after the line is complete, so a save made while typing resumes
        // on the same line.
        currentStoryLineIndex++;
        canTapToContinue = true;
        // The tap hint appears 5 s after each finished line unless a tap cancels it.
        Invoke("ShowTutorial", 5);
        yield return null;
    }

    /// <summary>
    /// Tap handler. A pending SMS or call tap opens it and releases the queue; a tap while typing
    /// shows the full line if that setting is on; a tap after typing advances the line, the item or
    /// the branch, or shows the answers.
    /// </summary>
    public void ShowFullText()
    {
        Debug.Log("SHOW FULL TEXT, GDE SAM? must tap: " + mustClickToContinueActivity);
        if (!mustClickToContinueActivity)
        {
            Debug.Log("MUST CLICK JE FALSE - can tap to continue: " + canTapToContinue + ", wait for emotion: " + waitForEmotion);
            if (canTapToContinue && !waitForEmotion)
            {
                canTapToContinue = false;

                if (tutorialHolder.activeSelf)
                {
                    tutorialHolder.SetActive(false);
                }
                else
                {
                    CancelInvoke("ShowTutorial");
                }

                switch (currentStoryItemType)
                {
                    case "StoryLine":
                        // Past the last line: load the next sibling; at the end of a branch, pop
                        // one level and run again at the parent. Popping from [4, 2] to [4] sets
                        // the item index to 4, the Choices item, so the repeat call loads item 5.
                        if (currentStoryLineIndex >= currentStoryLineItem.lines.Count)
                        {
                            if (currentStoryItemIndex < currentStoryItemNodeList[currentStoryItemNodeList.Count - 1].ParentNode.SelectNodes("storyItem").Count - 1)
                            {
                                currentStoryItemIndexList[currentStoryItemIndexList.Count - 1]++;
                                currentStoryItemIndex = currentStoryItemIndexList[currentStoryItemIndexList.Count - 1];
                                LoadStoryItem(currentStoryItemIndex);
                            }
                            else if (currentStoryItemNodeList.Count > 1)
                            {
                                currentStoryItemNodeList.RemoveAt(currentStoryItemNodeList.Count - 1);

                                currentStoryItemIndexList.RemoveAt(currentStoryItemIndexList.Count - 1);

                                RemoveLastNestedNodeResponse();


                                currentStoryItemIndex = currentStoryItemIndexList[currentStoryItemIndexList.Count - 1];
                                canTapToContinue = true;
                                // The line index is still past the end, so this recursive call
                                // advances past the parent Choices item.
                                ShowFullText();
                            }
                            else
                            {
                                EndChapter();
                            }
                        }
                        else
                        {
                            temporaryLineForVariousPurposes = currentStoryLineItem.lines[currentStoryLineIndex];
                            ShowNextLine(currentStoryLineItem.lines[currentStoryLineIndex]);
                            // Saved after the line starts but before it finishes, so the stored
                            // line index replays this line on resume.
                            SavePrefsStoryItem();
                        }
                        SoundManager.Instance.Play_ButtonClick();
                        break;
                    case "Choices":
                        // Index 1 means the question has finished typing; the index stays 1 until
                        // a response loads another item, and canTapToContinue stays false
                        // meanwhile, so further taps are ignored.
                        if (currentStoryLineIndex == 1)
                        {
                            //Create answers - depend on number of answers (choices)
                            if (activeChoiceHolder.childCount > 0)
                            {
                                // This child stays attached until the end of the frame; the loop
                                // below detaches it along with the rest.
                                Destroy(activeChoiceHolder.GetChild(activeChoiceHolder.childCount - 1).gameObject);
                            }
                            for (int j = activeChoiceHolder.childCount - 1; j >= 0; j--) //Destroy all choices that are potentially left in the Choice Holder
                            {
                                // Detaching before Destroy drops childCount at once, so the answer
                                // loop sees an empty holder instead of objects waiting to be
                                // destroyed.
                                GameObject destroyBlank = activeChoiceHolder.GetChild(j).gameObject;
                                destroyBlank.transform.parent = null;
                                Destroy(destroyBlank);
                            }

                            for (int j = 0; j < currentChoicesItem.answers.Count; j++)
                            {
                                // With the holder emptied above, childCount - 2 is -2, so each
                                // answer gets a fresh instance.
                                if (j > activeChoiceHolder.childCount - 2)
                                {
                                    GameObject newChoice;
                                    if (GlobalVariables.thumbsForClothesAndHair && currentChoicesItem.answers[j].action.Contains("DressUp"))
                                    {
                                        newChoice = Instantiate(choiceAnswerWithThumbPrefab, activeChoiceHolder);
                                        SetDressUpThumbnails(newChoice.transform.Find("ThumbMask").GetChild(0).GetComponent<Image>(), currentChoicesItem.answers[j].action);
                                    }
                                    else
                                    {
                                        newChoice = Instantiate(choiceAnswerPrefab, activeChoiceHolder);
                                    }
                                    newChoice.transform.localScale = Vector3.one;
                                    newChoice.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                                    newChoice.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = currentChoicesItem.answers[j].text;
                                    newChoice.GetComponent<ChoiceButton>().responseID = currentChoicesItem.answers[j].idResponse;
                                    newChoice.GetComponent<ChoiceButton>().SetPrice(currentChoicesItem.answers[j].price);
                                    responseSelected = false;
                                    // Each answer is moved to the top, so the holder ends with the
                                    // answers in reverse script order and the question, added
                                    // after them, last.
                                    newChoice.transform.SetAsFirstSibling();
                                }
                                else
                                {
                                    if (GlobalVariables.thumbsForClothesAndHair && currentChoicesItem.answers[j].action.Contains("DressUp"))
                                    {
                                        SetDressUpThumbnails(activeChoiceHolder.GetChild(j).Find("ThumbMask").GetChild(0).GetComponent<Image>(), currentChoicesItem.answers[j].action);
                                    }
                                    activeChoiceHolder.GetChild(j).Find("Text").GetComponent<TextMeshProUGUI>().text = currentChoicesItem.answers[j].text;
                                    activeChoiceHolder.GetChild(j).GetComponent<ChoiceButton>().responseID = currentChoicesItem.answers[j].idResponse;
                                    activeChoiceHolder.GetChild(j).GetComponent<ChoiceButton>().SetPrice(currentChoicesItem.answers[j].price);

                                    if (!activeChoiceHolder.GetChild(j).GetComponent<Button>().interactable)
                                    {
                                        activeChoiceHolder.GetChild(j).GetComponent<Button>().interactable = true;
                                    }
                                    responseSelected = false;
                                    activeChoiceHolder.GetChild(j).SetAsFirstSibling();
                                }
                            }

                            // A question bubble is added only when the question has text; its
                            // prefab follows the first answer's DressUp action.
                            if (textForActiveCharacter.text.Length > 0)
                            {
                                GameObject newQuestion;
                                if (GlobalVariables.thumbsForClothesAndHair && currentChoicesItem.answers[0].action.Contains("DressUp"))
                                {
                                    newQuestion = Instantiate(choiceQuestionForThumbsPrefab, activeChoiceHolder);
                                }
                                else
                                {
                                    newQuestion = Instantiate(choiceQuestionPrefab, activeChoiceHolder);
                                }
                                newQuestion.transform.localScale = Vector3.one;
                                newQuestion.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                                newQuestion.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = currentChoicesItem.question.text.Replace("****", mainActorCustomName);
                            }


                            //Animate choices coming in - choices
                            activeChoiceHolder.parent.parent.Find("ChoicesTransparentBG").GetComponent<Animator>().Play("BGShow", 0, 0);
                            // The speaker's bubble, or only its tap button for an empty question,
                            // hides while the answers are up; SMS keeps its phone text.
                            if (textForActiveCharacter.text.Length > 0)
                            {
                                if (!smsActive)
                                {
                                    textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0);
                                }
                            }
                            else if (!smsActive)
                            {
                                textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideOnlyTapButton", 0, 0);
                            }

                            activeChoiceHolder.parent.GetComponent<Animator>().Play("ShowChoices", 0, 0);
                            cannotClickAgainOnResponse = false;
                        }
                        break;
                }
            }
            else
            {
                //DONT SHOW FULL MESSAGE IF THERE IS NO "CAN TAP TO CONTINUE" AS THIS WILL DESTROY ALL CHOICES, WE ONLY WANT THAT TAP ON THE CHOICE ITSELF
                if (!showFullMessage && GlobalVariables.showFullMessageOnClick && !waitForEmotion)
                {
                    showFullMessage = true;
                }
            }
        }
        else
        {
            Debug.Log("MUST CLICK JE TRUE, USAO DOLE");
            // Both the SMS and the call branch release the queue and then run the deferred typing.
            mustClickToContinueActivity = false;

            if (smsActive)
            {
                activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Play("OpenSMS", 0, 0);
                Debug.Log("NJANJANJANAJ POZIV 4");
                CheckAndExecuteAction();
                if (doAction != null)
                {
                    doAction();
                    doAction = null;
                }
            }
            else if (phoneCallActive > 0)
            {
                Debug.Log("NJANJANJANAJ POZIV 5");
                CheckAndExecuteAction();
                if (doAction != null)
                {
                    doAction();
                    doAction = null;
                }
            }
        }
    }

    /// <summary>
    /// Advances past the current item with the same rules as the end of a StoryLine, calling itself
    /// after popping a level. A skipped last item inside nested branches can pop several levels in
    /// one call, and past the root's last item the chapter ends.
    /// </summary>
    public void SkipStoryItem() //for conditions - if player doesn't have certain condition - but cannot use in NextStoryItem, as it can't know about noncondition child nodes
    {
        // The item after starts at its first line, also when a resumed chapter's item is skipped.
        currentStoryLineIndex = 0;
        if (currentStoryItemIndex < currentStoryItemNodeList[currentStoryItemNodeList.Count - 1].ParentNode.SelectNodes("storyItem").Count - 1)
        {
            currentStoryItemIndexList[currentStoryItemIndexList.Count - 1]++;
            currentStoryItemIndex = currentStoryItemIndexList[currentStoryItemIndexList.Count - 1];
            LoadStoryItem(currentStoryItemIndex);
        }
        else if (currentStoryItemNodeList.Count > 1)
        {
            currentStoryItemNodeList.RemoveAt(currentStoryItemNodeList.Count - 1);

            currentStoryItemIndexList.RemoveAt(currentStoryItemIndexList.Count - 1);

            RemoveLastNestedNodeResponse();


            currentStoryItemIndex = currentStoryItemIndexList[currentStoryItemIndexList.Count - 1];
            canTapToContinue = true;
            SkipStoryItem();
        }
        else
        {
            EndChapter();
        }
    }

    /// <summary>
    /// Runs the chosen answer's actions, hides the answers, then enters the branch at index
    /// responseID if it has storyItem children; otherwise it moves past the Choices item.
    /// </summary>
    public void HandleResponse(int responseID) //Response is clicked on - pick that choice, but before that: handle action assigned with it
    {
        for (int i = 0; i < currentChoicesItem.answers.Count; i++)
        {
            if (currentChoicesItem.answers[i].idResponse == responseID)
            {
                // Runs before responseSelected is reset, so the answer's action does not close an
                // open SMS or call.
                HandleActions(currentChoicesItem.answers[i].action);
                break;
            }
        }
        activeChoiceHolder.parent.parent.Find("ChoicesTransparentBG").GetComponent<Animator>().Play("BGHide", 0, 0);
        activeChoiceHolder.parent.GetComponent<Animator>().Play("HideChoices", 0, 0);

        // The branch is the responseID-th storyItem under the Choices node; its own storyItem
        // children are the branch's items.
        if (currentStoryItemNodeList[currentStoryItemNodeList.Count - 1].SelectNodes("storyItem").Item(responseID).SelectNodes("storyItem").Count > 0)
        {
            // Saved before pushing the level so a resume can rebuild this path.
            SaveNestedNodeResponse(responseID, currentStoryItemIndex);
            currentStoryItemIndex = 0;
            currentStoryItemIndexList.Add(currentStoryItemIndex);

            XmlNode temporaryStoryItemNode = currentStoryItemNodeList[currentStoryItemNodeList.Count - 1].SelectNodes("storyItem").Item(responseID).SelectNodes("storyItem").Item(currentStoryItemIndex);
            currentStoryItemNodeList.Add(temporaryStoryItemNode);

            responseSelected = false;

            // Reset so the first bubble in the branch animates in without hiding an old one.
            lastMessageType_left = lastMessageType_right = -1;

            LoadStoryItem(currentStoryItemIndex);
        }
        else
        {
            lastMessageType_left = lastMessageType_right = -1;
            responseSelected = false;
            SkipStoryItem();
        }
        SoundManager.Instance.Play_ButtonClick();
    }

    #endregion

    #region Conditions (Set condition in course of story, use it as condition to trigger if statement somewhere in the story...differently, diversify the story)

    /// <summary>
    /// Adds only if missing from the global list, then writes both this chapter's list and the
    /// cleared list; setting a cleared condition takes it off the cleared list.
    /// </summary>
    private void AddCondition(string newCondition)
    {
        if (!listOfConditionsGlobal.Contains(newCondition))
        {
            listOfConditionsGlobal.Add(newCondition);
            listOfConditionsCurrentChapter.Add(newCondition);
            if (listOfClearedConditions.Contains(newCondition))
            {
                listOfClearedConditions.Remove(newCondition);
            }
            PlayerPrefs.SetString("Conditions_Chapter" + GlobalVariables.currentChapterSelected, string.Join("#", listOfConditionsCurrentChapter.ToArray()));
            // Written without PlayerPrefs.Save; the next Save call in this class stores it.
            PlayerPrefs.SetString("ClearedConditions", string.Join("#", listOfClearedConditions.ToArray()));
        }
    }

    /// <summary>
    /// Acts only on a condition present in the global list. Adding it to the cleared list lets
    /// LoadProgress remove it even when another chapter's saved list still holds it.
    /// </summary>
    private void RemoveCondition(string conditionToRemove)
    {
        if (listOfConditionsGlobal.Contains(conditionToRemove))
        {
            listOfConditionsGlobal.Remove(conditionToRemove);
            listOfConditionsCurrentChapter.Remove(conditionToRemove);
            if (!listOfClearedConditions.Contains(conditionToRemove))
            {
                listOfClearedConditions.Add(conditionToRemove);
            }

            PlayerPrefs.SetString("Conditions_Chapter" + GlobalVariables.currentChapterSelected, string.Join("#", listOfConditionsCurrentChapter.ToArray()));
            PlayerPrefs.SetString("ClearedConditions", string.Join("#", listOfClearedConditions.ToArray()));
        }
    }
    /// <summary>
    /// Empties both lists and deletes every unlocked chapter's saved key; the cleared list is left
    /// as it is.
    /// </summary>
    private void ClearAllConditions()
    {
        listOfConditionsGlobal.Clear();
        listOfConditionsCurrentChapter.Clear();
        for (int i = 1; i <= GlobalVariables.lastUnlockedChapter; i++)
        {
            if (PlayerPrefs.HasKey("Conditions_Chapter" + i))
            {
                PlayerPrefs.DeleteKey("Conditions_Chapter" + i);
            }
        }
    }

    #endregion
    #region Thumbnails and choices answer thumbnail
    /// <summary>
    /// Name and sprite pair that Unity can serialize for the inspector.
    /// </summary>
    [System.Serializable]
    public class PhoneThumbnail
    {
        public string name;
        public Sprite thumbnail;
        public PhoneThumbnail()
        {

        }
    }
    /// <summary>
    /// Exact match on actorName; without a match it returns null, which leaves the phone thumbnail
    /// empty.
    /// </summary>
    private Sprite FindThumbnail(string nameForSearch)
    {
        for (int i = 0; i < scriptableObjectChapter.scriptableObj.characterThumbnails.Length; i++)
        {
            if (scriptableObjectChapter.scriptableObj.characterThumbnails[i].actorName.Equals(nameForSearch))
            {
                return scriptableObjectChapter.scriptableObj.characterThumbnails[i].thumbnail;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the first '#' entry containing "DressUp", in the form DressUpOutfit_name or
    /// DressUpOutfit_name_actor, with actor defaulting to "Me". For
    /// "SetCondition_x#DressUpOutfit_red_Me", the name is "red" and the actor "Me". Anima2D
    /// characters and DressUpAll get no thumbnail.
    /// </summary>
    private void SetDressUpThumbnails(Image image, string actionDetails)
    {
        if (actionDetails.Contains("Outfit"))
        {
            if (scriptableObjectChapter.scriptableObj.characterTypeIsAnima2D)
            {
            }
            else
            {
                string[] actionDetailsSeparation = actionDetails.Split('#');
                string dressUpAction = string.Empty;
                for (int i = 0; i < actionDetailsSeparation.Length; i++)
                {
                    if (actionDetailsSeparation[i].Contains("DressUp"))
                    {
                        dressUpAction = actionDetailsSeparation[i];
                        break;
                    }
                }
                string whichActor = dressUpAction.Split('_').Length > 2 ? dressUpAction.Split('_')[2] : "Me";
                image.sprite = FindClothesThumbs_Simple2D(dressUpAction.Split('_')[1], whichActor);
            }
        }
        else if (actionDetails.Contains("Hair"))
        {
            if (scriptableObjectChapter.scriptableObj.characterTypeIsAnima2D)
            {
            }
            else
            {
                string[] actionDetailsSeparation = actionDetails.Split('#');
                string dressUpAction = string.Empty;
                for (int i = 0; i < actionDetailsSeparation.Length; i++)
                {
                    if (actionDetailsSeparation[i].Contains("DressUp"))
                    {
                        dressUpAction = actionDetailsSeparation[i];
                        break;
                    }
                }
                string whichActor = dressUpAction.Split('_').Length > 2 ? dressUpAction.Split('_')[2] : "Me";
                image.sprite = FindHairstylesThumbs_Simple2D(dressUpAction.Split('_')[1], whichActor);
            }
        }
    }
    /// <summary>
    /// Returns null when the actor or the outfit name is not found in the chapter data.
    /// </summary>
    private Sprite FindClothesThumbs_Simple2D(string nameForSearch, string actorName)
    {
        int indexForCharacter = scriptableObjectChapter.scriptableObj.GetIndexOfActor(actorName);
        if (indexForCharacter >= 0)
        {
            int indexForClothes = scriptableObjectChapter.scriptableObj.GetIndexOfClothes2D(nameForSearch, indexForCharacter);
            if (indexForClothes >= 0)
            {
                return scriptableObjectChapter.scriptableObj.characterThumbnails[indexForCharacter].clothesSimple[indexForClothes].thumbnail;
            }
        }
        return null;
    }
    /// <summary>
    /// Same lookup as for clothes, over the hairstyles list.
    /// </summary>
    private Sprite FindHairstylesThumbs_Simple2D(string nameForSearch, string actorName)
    {
        int indexForCharacter = scriptableObjectChapter.scriptableObj.GetIndexOfActor(actorName);
        if (indexForCharacter >= 0)
        {
            int indexForClothes = scriptableObjectChapter.scriptableObj.GetIndexOfHair2D(nameForSearch, indexForCharacter);
            if (indexForClothes >= 0)
            {
                return scriptableObjectChapter.scriptableObj.characterThumbnails[indexForCharacter].hairstylesSimple[indexForClothes].thumbnail;
            }
        }
        return null;
    }
    #endregion

    /// <summary>
    /// Slides the character to x = 0 with a Lerp factor that starts at 0.2 and grows by deltaTime
    /// each frame. From x = -300 the first frame gives -240. It stops within 1 unit, then hides the
    /// bubble and name, snaps to 0 and hands over to selfie mode.
    /// </summary>
    IEnumerator PositionForSelfie()
    {
        float leftCharacterXposition = activeCharacter.GetComponent<RectTransform>().anchoredPosition.x;
        float timer = 0.2f;
        while (Mathf.Abs(leftCharacterXposition) > 1)
        {
            leftCharacterXposition = Mathf.Lerp(leftCharacterXposition, 0f, timer);
            activeCharacter.GetComponent<RectTransform>().anchoredPosition = new Vector2(leftCharacterXposition, 0);
            timer += Time.deltaTime;
            // Yielding a plain float just waits one frame.
            yield return Time.deltaTime;
        }
        if (textForActiveCharacter != null)
        {
            textForActiveCharacter.transform.parent.gameObject.SetActive(false);
        }
        if (nameForActiveCharacter != null)
        {
            nameForActiveCharacter.transform.parent.gameObject.SetActive(false);
        }
        activeCharacter.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        SelfieHandler.Instance.PrepareForSelfieMode();
    }

    /// <summary>
    /// Public hook for the end of selfie mode. It restores the UI hidden by SelfieAction, counts
    /// the selfie line as shown, and either releases the next priority group or, as the last step,
    /// hides the character, runs the rest of the queue and advances.
    /// </summary>
    public void SelfieDone()
    {
        characterSetWithAction = false;
        // Undoes SelfieAction hiding the parent's first child.
        transform.parent.GetChild(0).gameObject.SetActive(true);
        if (textForActiveCharacter != null)
        {
            textForActiveCharacter.transform.parent.gameObject.SetActive(true);
        }
        if (nameForActiveCharacter != null)
        {
            nameForActiveCharacter.transform.parent.gameObject.SetActive(true);
        }
        animationForActionIsActive = false;
        currentStoryLineIndex++;
        canTapToContinue = true;
        activeCharacter.gameObject.SetActive(true);
        // Reads through Instance, which is this object once it has been found.
        Instance.activeCharacter.GetChild(0).GetComponent<Animator>().Play("PoseIdle", 0, 0);
        animateCharacterOverride = true;
        Debug.Log("stack of priorities: " + stackOfPriorities.Count);
        // More than one recorded priority means other priority actions still wait, so only the
        // next group is released.
        if (stackOfPriorities.Count > 1)
        {
            Debug.Log("NJANJANJANAJ POZIV 6");
            CheckAndExecuteAction();
        }
        else
        {
            activeCharacter.gameObject.SetActive(false);
            Debug.Log("ACTIVE CHARACTER: " + activeCharacter);
            // The actions queued behind the selfie run now. The last entry shows the selfie line,
            // which counts as shown, so it is dropped.
            actionStack.RemoveAt(actionStack.Count - 1);
            parameterStack.RemoveAt(parameterStack.Count - 1);
            CheckAndExecuteAction();
            // canTapToContinue is already true above, so this advances to the next line at once.
            ShowFullText();
        }
    }
    #region Enable and disable tutorial icon on canvas

    /// <summary>
    /// Invoked five seconds after a line finishes typing.
    /// </summary>
    void ShowTutorial()
    {
        tutorialHolder.SetActive(true);
    }

    #endregion
    #region PlayerNameChange and endChapter

    /// <summary>
    /// Public hook for the name popup; the work runs as a coroutine so it can wait before resuming
    /// the story.
    /// </summary>
    public void PlayerNameChanged(GameObject inputField)
    {
        StartCoroutine(PlayerNameChangedCoroutine(inputField));
    }

    /// <summary>
    /// An empty name shows the error text and keeps the popup open. A valid name is saved, the
    /// popup closes, and after a short wait the story resumes: the next priority group if more
    /// remain, the rest of the queue if it holds more than the line itself, or else the line
    /// directly.
    /// </summary>
    IEnumerator PlayerNameChangedCoroutine(GameObject inputField)
    {
        string inputName = inputField.GetComponent<TMP_InputField>().text;
        if (inputName.Length == 0)
        {
            transform.parent.GetComponent<MenuManager>().currentPopUpMenu.transform.Find("AnimationHolder/Body/TextHolder/TextError").GetComponent<TextMeshProUGUI>().enabled = true;
            SoundManager.Instance.Play_FailSound();
        }
        else
        {
            transform.parent.GetComponent<MenuManager>().currentPopUpMenu.transform.Find("AnimationHolder/Body/TextHolder/TextError").GetComponent<TextMeshProUGUI>().enabled = false;
            mainActorCustomName = inputField.GetComponent<TMP_InputField>().text;
            transform.parent.GetComponent<MenuManager>().ClosePopUpMenu("PopUpEnterCharacterName");
            PlayerPrefs.SetString("CustomPlayerName", mainActorCustomName);
            PlayerPrefs.Save();
            Debug.Log("koliko je count: " + stackOfPriorities.Count);
            if (stackOfPriorities.Count > 1)
            {
                Debug.Log("PLAYER NAME CHANGED - jedan kurac");
                yield return new WaitForSeconds(0.35f);
                CheckAndExecuteAction();
            }
            else
            {
                Debug.Log("PLAYER NAME CHANGED - drugi kurac");
                Debug.Log("PLAYER NAME CHANGED - u akciju: " + actionStack.Count);
                for (int i = 0; i < actionStack.Count; i++)
                {
                    Debug.Log("koj kurac akcije: " + actionStack[i].Method.Name);
                }
                yield return new WaitForSeconds(0.5f);
                if (actionStack.Count > 1)
                {
                    CheckAndExecuteAction();
                }
                else if (!temporaryLineForVariousPurposes.text.Equals(string.Empty))
                {
                    ShowNextLineAfterAction();
                }
                else
                {
                    Debug.Log("OVDE SAM IZGLEDA");
                    ShowNextLineAfterAction();
                    // An empty line types nothing, so TypeText sets canTapToContinue before its
                    // first yield and this call advances past the line at once.
                    ShowFullText();
                }
            }
        }
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Records the chapter as completed and unlocks the next one, by starting its timer or
    /// unlocking it at once. It then clears the position keys, returns to MainScene and prepares
    /// the chapter after next. Finishing chapter 3 with 3 unlocked affects chapter 4 and prepares
    /// chapter 5 as "chapter05".
    /// </summary>
    private void EndChapter()
    {
        GlobalVariables.lastCompletedChapter = GlobalVariables.currentChapterSelected;
        PlayerPrefs.SetInt("LastCompletedChapter", GlobalVariables.lastCompletedChapter);
        Debug.Log("THE END...of chapter");
        // The chapter after the one just played, when it is not unlocked yet; a replay unlocks nothing.
        int nextChapter = GlobalVariables.currentChapterSelected + 1;
        if (nextChapter > GlobalVariables.lastUnlockedChapter)
        {
            // A positive timer for the next chapter starts that timer instead of unlocking it now.
            if (TimerTickChapters.Instance.totalTimesInSeconds.ContainsKey(nextChapter) && TimerTickChapters.Instance.totalTimesInSeconds[nextChapter] > 0)
            {
                TimerTickChapters.Instance.AddTime(TimerTickChapters.Instance.totalTimesInSeconds[nextChapter], nextChapter, null);
            }
            else
            {
                GlobalVariables.lastUnlockedChapter++;
                PlayerPrefs.SetInt("LastUnlockedChapter", GlobalVariables.lastUnlockedChapter);
                MainScene.animateChapterUnlock = true;
                PlayerPrefs.SetInt("MustAnimateChapterUnlock", 1);
            }
        }

        // With the item key gone, the next start of this chapter begins from the top.
        PlayerPrefs.DeleteKey("CurrentStoryItemIndex");
        PlayerPrefs.DeleteKey("CurrentStoryLineIndex");
        PlayerPrefs.Save();

        GlobalVariables.sceneToLoad = "MainScene";
        BackgroundHandler.Instance.TransitionON();
        AssetBundleManager.Instance.LoadGlobalSettingsAfterGameplay();
        SoundManager.Instance.CheckAndStopSounds();

        // The download is started only when the chapter is not already marked as downloaded and
        // the asset bundle manager knows it.
        int chapterToPrepare = GlobalVariables.currentChapterSelected + 2;
        if (!PlayerPrefs.HasKey("DownloadedChapter" + chapterToPrepare))
        {
            string chapterKey = chapterToPrepare >= 10 ? "chapter" + chapterToPrepare : "chapter0" + chapterToPrepare;
            if (AssetBundleManager.Instance.ChapterData.ContainsKey(chapterKey))
            {
                AssetBundleManager.Instance.ChapterDownlodOnlyFromGameplay(chapterKey, chapterToPrepare);
            }
        }
    }

    /// <summary>
    /// Leaving mid-chapter keeps the saved position keys, so reopening the chapter resumes where it
    /// was left; the animated moments' state is saved too.
    /// </summary>
    public void ReturnToMainScene()
    {
        MainScene.animateChapterUnlock = false;
        GlobalVariables.sceneToLoad = "MainScene";
        BackgroundHandler.Instance.TransitionON();
        AssetBundleManager.Instance.LoadGlobalSettingsAfterGameplay();
        SoundManager.Instance.CheckAndStopSounds();
        MomentsHandler.Instance.SaveState_AnimatedMoments();
    }

    #endregion

    #region Refresh Ui Text

    /// <summary>
    /// Writes localized strings into the return popup and the tap hint; each path must exist under
    /// this object or its parent.
    /// </summary>
    void RefreshTexts()
    {
        Transform temporaryPopUp = transform.parent.Find("PopUps/ReturnToHomePopup/AnimationHolder/Body");
        temporaryPopUp.Find("HeaderHolder/Header/Title").GetComponent<TextMeshProUGUI>().text = LanguageManager.exitChapter;
        temporaryPopUp.Find("TextHolder/TextBody").GetComponent<TextMeshProUGUI>().text = LanguageManager.areYouSureReturnToChapterSelection;
        temporaryPopUp.Find("ButtonYES/TextYES").GetComponent<TextMeshProUGUI>().text = LanguageManager.yes;
        temporaryPopUp.Find("ButtonNO/TextNO").GetComponent<TextMeshProUGUI>().text = LanguageManager.no;

        transform.Find("TutorialHolder/AnimationHolder/TapToContinueText").GetComponent<Text>().text = LanguageManager.tapToContinue;
    }

    #endregion
    #region Handling ACTIONS and Sorting thier Priorities - Change backdrop, character position? and other

    //Sound Managers
    public void PlaySoundButtonClick()
    {
        SoundManager.Instance.Play_ButtonClick();
    }

    //Moment start and end
    public void MomentStartAction(string temporaryActionValue)
    {
        animationForActionIsActive = true;
        momentActive = true;

        if (textForActiveCharacter != null)
        {
            if (!textForActiveCharacter.text.Equals(string.Empty) && textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
            {
                textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0);
            }
        }
        if (objectForCharacterPosition != null)
        {
            objectForCharacterPosition.parent.GetComponent<Animator>().Play("Hide", 0, 0);
        }
        animateCharacterOverride = true;
        lastMessageType_left = lastMessageType_right = -1;
        textForActiveCharacter = null;
        characterSetWithAction = true;
        MomentsHandler.Instance.StartMomentStatic(temporaryActionValue);
    }

    /// <summary>
    /// Same preparation as MomentStartAction, but hands over to the animated moment path.
    /// </summary>
    public void AnimatedMomentStartAction(string temporaryActionValue)
    {
        animationForActionIsActive = true;
        momentActive = true;

        if (textForActiveCharacter != null)
        {
            if (!textForActiveCharacter.text.Equals(string.Empty) && textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
            {
                textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0);
            }
        }
        if (objectForCharacterPosition != null)
        {
            objectForCharacterPosition.parent.GetComponent<Animator>().Play("Hide", 0, 0);
        }
        animateCharacterOverride = true;
        lastMessageType_left = lastMessageType_right = -1;
        textForActiveCharacter = null;
        characterSetWithAction = true;
        MomentsHandler.Instance.StartMomentAnimated(temporaryActionValue);
    }

    //Change backdrop action
    private void ChangeBgAction(string temporaryActionValue)
    {
        if (!BackgroundHandler.Instance.currentBgName.Equals(temporaryActionValue))
        {
            animationForActionIsActive = true;
            BackgroundHandler.Instance.bgActionAnimating = true;
            BackgroundHandler.Instance.currentBgName = temporaryActionValue;
            PlayerPrefs.SetString("CurrentBG", BackgroundHandler.Instance.currentBgName);
            PlayerPrefs.Save();
            BackgroundHandler.Instance.bgManager.scriptableObj.backgroundEffects = ChapterManager.BgEffects.FadeOutFadeIn;
            BackgroundHandler.Instance.FindAndSetBackground(1f);
            if (textForActiveCharacter != null)
            {
                if (!textForActiveCharacter.text.Equals(string.Empty) && textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
                {
                    textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0);
                }
            }
            if (objectForCharacterPosition != null)
            {
                objectForCharacterPosition.parent.GetComponent<Animator>().Play("Hide", 0, 0);
            }
            animateCharacterOverride = true;
            lastMessageType_left = lastMessageType_right = -1;
            textForActiveCharacter = null;
        }
        else
        {
            Debug.Log("OVDE USLO GOVNO");
            CheckAndExecuteAction();
        }
    }

    //Showing clock
    private void ClockAction(string temporaryActionValue = "")
    {
        characterSetWithAction = true;

        if (activeCharacter != null)
        {
            if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
            {
                activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0);
                activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0);
            }
            activeCharacter.gameObject.SetActive(false);
            activeCharacter.SetParent(allCharactersHolder);
            // The line being shown, also when it is a Choices item's question.
            temporaryLineForVariousPurposes.actor = activeCharacter.GetComponent<StoryCharacter>().name;
        }
        activeCharacter = allCharactersHolder.Find("Character_Narator_Clock");
        SoundManager.Instance.Play_ClockTicking();
    }

    //Showing calendar
    private void CalendarAction(string temporaryActionValue = "")
    {
        characterSetWithAction = true;

        if (activeCharacter != null)
        {
            if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
            {
                activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0);
                activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0);
            }
            activeCharacter.gameObject.SetActive(false);
            activeCharacter.SetParent(allCharactersHolder);
            temporaryLineForVariousPurposes.actor = activeCharacter.GetComponent<StoryCharacter>().name;
        }
        activeCharacter = allCharactersHolder.Find("Character_Narator_Calendar");
        if (!Calendar.animating)
        {
            Calendar.animating = true;
            activeCharacter.GetChild(0).GetChild(0).GetComponent<Calendar>().RandomizeCalendar();
        }
    }

    //Sms action - standard
    private void SmsAction(string temporaryActionValue = "")
    {
        Debug.Log("OVO SE POZVALO SMS ACTION");
        if (!smsActive)
        {
            if (activeCharacter != null)
            {
                if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
                {
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0);
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0);
                }
                activeCharacter.gameObject.SetActive(false);
                activeCharacter.SetParent(allCharactersHolder);
            }
            activeCharacter = allCharactersHolder.Find("Character_SMS");

            mustClickToContinueActivity = true;
            smsActive = true;
            characterSetWithAction = true;
            textObjectOverridenWithAction = true;
            animateCharacterSMS = false;

            activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").GetComponent<Image>().sprite = FindThumbnail(temporaryLineForVariousPurposes.actor);
            firstSMStype = 1;
            SoundManager.Instance.Play_SmsSound();
            stackOfPriorities.Add((int)ActionPriorities.Sms);
            Debug.Log("NIJE BILO AKTIVNO USAO U PRVI IF");

            ShowNextLineAfterAction();
        }
        else
        {
            waitForAnimateSMStexting = true; //Ovo mi trba da se zna kad se animira text
            characterSetWithAction = true;

            if (!activeCharacter.GetComponent<StoryCharacter>().name.Equals(temporaryLineForVariousPurposes.actor) && !activeCharacter.GetComponent<StoryCharacter>().name.Equals("SMS"))
            {
                animateCharacterSMS = true;
            }
            else
            {
                animateCharacterSMS = false;
            }

            activeCharacter.GetComponent<StoryCharacter>().name = temporaryLineForVariousPurposes.actor;
            if (!waitForAnimateSMStexting)
            {
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").GetComponent<Image>().sprite = FindThumbnail(temporaryLineForVariousPurposes.actor);
            }
            Debug.Log("BILO AKTIVNO USAO U DRUGI IF");
        }
        // A normal SMS after a hidden one hides the placeholder thumbnail again.
        if (hiddenSMSactive)
        {
            hiddenSMSactive = false;
            if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumbHidden") != null)
            {
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumbHidden").GetComponent<Image>().enabled = false;
            }
        }
    }

    //Sms action - ME
    private void SmsMeAction(string temporaryActionValue = "")
    {
        if (!smsActive)
        {
            waitForAnimateSMStexting = true; //Ovo mi trba da se zna kad se animira text

            if (activeCharacter != null)
            {
                if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
                {
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0);
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0);
                }
                activeCharacter.gameObject.SetActive(false);
                activeCharacter.parent = allCharactersHolder;
            }
            activeCharacter = allCharactersHolder.Find("Character_SMS");
            smsActive = true;
            characterSetWithAction = true;
            textObjectOverridenWithAction = true;
            animateCharacterSMS = false;

            if (!waitForAnimateSMStexting)
            {
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").GetComponent<Image>().sprite = FindThumbnail(temporaryLineForVariousPurposes.actor);
            }
            firstSMStype = 2;
        }
        else
        {
            waitForAnimateSMStexting = true; //Ovo mi trba da se zna kad se animira text
            characterSetWithAction = true;

            if (!activeCharacter.GetComponent<StoryCharacter>().name.Equals(temporaryLineForVariousPurposes.actor) && !activeCharacter.GetComponent<StoryCharacter>().name.Equals("SMS"))
            {
                animateCharacterSMS = true;
            }
            else
            {
                animateCharacterSMS = false;
            }

            activeCharacter.GetComponent<StoryCharacter>().name = temporaryLineForVariousPurposes.actor;
            if (!waitForAnimateSMStexting)
            {
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").GetComponent<Image>().sprite = FindThumbnail(temporaryLineForVariousPurposes.actor);
            }
        }
        if (hiddenSMSactive)
        {
            hiddenSMSactive = false;
            if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumbHidden") != null)
            {
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumbHidden").GetComponent<Image>().enabled = false;
            }
        }
    }

    //Selfie
    private void SelfieAction(string temporaryActionValue = "")
    {
        animationForActionIsActive = true;
        transform.parent.GetChild(0).gameObject.SetActive(false);
        if (textForActiveCharacter != null)
        {
            textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0);
        }
        if (activeCharacter != null)
        {
            activeCharacter.gameObject.SetActive(false);
            activeCharacter.parent = allCharactersHolder;
        }
        lastMessageType_left = lastMessageType_right = -1;
        activeCharacter = allCharactersHolder.Find("Character_" + temporaryLineForVariousPurposes.actor);
        if (!activeCharacter.gameObject.activeSelf)
        {
            activeCharacter.gameObject.SetActive(true);
        }
        //Setup to neutral emotion
        activeCharacter.GetChild(0).GetComponent<Animator>().SetInteger("Emotion", (int)ListOfEmotions.neutral);
        activeCharacter.GetChild(0).GetComponent<Animator>().Play("neutral", 1, 0);
        currentEmotion = GetEmotionID(temporaryLineForVariousPurposes.emotion.ToLowerInvariant());
        Invoke("SetNewEmotion", 0.25f);
        characterSetWithAction = true;
        StartCoroutine(PositionForSelfie());
    }

    //Phone call action - standard
    private void PhoneCallAction(string temporaryActionValue = "")
    {
        if (phoneCallActive == 0)
        {
            if (activeCharacter != null)
            {
                if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
                {
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0);
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0);
                }
                activeCharacter.gameObject.SetActive(false);
                activeCharacter.parent = allCharactersHolder;
            }
            activeCharacter = allCharactersHolder.Find("Character_Call");
            phoneCallActive = 1; //zove (incoming)
            if (!activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/IncomingCallHolder").gameObject.activeSelf)
            {
                if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CallingHolder").gameObject.activeSelf)
                {
                    activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CallingHolder").gameObject.SetActive(false);
                }
                if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/TalkingHolder").gameObject.activeSelf)
                {
                    activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/TalkingHolder").gameObject.SetActive(false);
                }
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/IncomingCallHolder").gameObject.SetActive(true);
            }

            activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").GetComponent<Image>().sprite = FindThumbnail(temporaryLineForVariousPurposes.actor);
        }
        characterSetWithAction = true;
        SoundManager.Instance.Play_PhoneRinging();
    }

    //Phone call action - ME
    private void PhoneCallMeAction(string temporaryActionValue = "")
    {
        if (phoneCallActive == 0)
        {
            if (activeCharacter != null)
            {
                if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
                {
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0);
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0);
                }
                activeCharacter.gameObject.SetActive(false);
                activeCharacter.SetParent(allCharactersHolder);
            }
            activeCharacter = allCharactersHolder.Find("Character_Call");
            phoneCallActive = 1; //zove (incoming)
            if (!activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CallingHolder").gameObject.activeSelf)
            {
                if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/IncomingCallHolder").gameObject.activeSelf)
                {
                    activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/IncomingCallHolder").gameObject.SetActive(false);
                }
                if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/TalkingHolder").gameObject.activeSelf)
                {
                    activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/TalkingHolder").gameObject.SetActive(false);
                }
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CallingHolder").gameObject.SetActive(true);
            }

            activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").GetComponent<Image>().sprite = FindThumbnail(temporaryLineForVariousPurposes.actor);
        }
        characterSetWithAction = true;
        SoundManager.Instance.Play_PhoneDialing();
    }

    //Phone Talking action
    private void PhoneTalkingAction(string temporaryActionValue = "")
    {
        if (phoneCallActive == 1 || phoneCallActive == 0)
        {
            if (phoneCallActive == 0)
            {
                if (activeCharacter != null)
                {
                    if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
                    {
                        activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0);
                        activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0);
                    }
                    activeCharacter.gameObject.SetActive(false);
                    activeCharacter.parent = allCharactersHolder;
                }
                activeCharacter = allCharactersHolder.Find("Character_Call");
                if (textForActiveCharacter != null && textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
                {
                    textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0);
                }

            }
            if (!activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/TalkingHolder").gameObject.activeSelf)
            {
                if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CallingHolder").gameObject.activeSelf)
                {
                    activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CallingHolder").gameObject.SetActive(false);
                }
                if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/IncomingCallHolder").gameObject.activeSelf)
                {
                    activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/IncomingCallHolder").gameObject.SetActive(false);
                }
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/TalkingHolder").gameObject.SetActive(true);
            }
            lastMessageType_left = lastMessageType_right = -1;
        }
        phoneCallActive = 2; //Aktivan razgovor
        characterSetWithAction = true;

        activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").GetComponent<Image>().sprite = FindThumbnail(temporaryLineForVariousPurposes.actor);
    }

    //DressUp_Outfit
    private void DressUpOutfitAction(string temporaryActionValue)
    {
        Debug.Log("MORA DA UDJE OVDE ZNACI: " + temporaryActionValue);
        string[] temporaryDressupActionValue = temporaryActionValue.Split('_');
        string whichActor = temporaryDressupActionValue.Length == 2 ? temporaryDressupActionValue[1] : "Me";
        if (activeCharacter != null && activeCharacter.GetComponent<StoryCharacter>().name.Equals(whichActor))
        {
            if (GlobalVariables.characterTypeIsAnima2D)
            {
                activeCharacter.GetComponent<StoryCharacter>().SetupOutfitForCharacter(temporaryDressupActionValue[0]);
            }
            else
            {
                activeCharacter.GetComponent<StoryCharacter>().SetupOutfitForCharacter_simple2D(temporaryDressupActionValue[0]);
            }
            SoundManager.Instance.Play_SuccessSound();
        }
        else
        {
            if (GlobalVariables.characterTypeIsAnima2D)
            {
                allCharactersHolder.Find("Character_" + whichActor).GetComponent<StoryCharacter>().SetupOutfitForCharacter(temporaryDressupActionValue[0]);
            }
            else
            {
                allCharactersHolder.Find("Character_" + whichActor).GetComponent<StoryCharacter>().SetupOutfitForCharacter_simple2D(temporaryDressupActionValue[0]);
            }
        }
    }

    //DressUp_Hair
    private void DressUpHairAction(string temporaryActionValue)
    {
        string[] temporaryDressupActionValue = temporaryActionValue.Split('_');
        string whichActor = temporaryDressupActionValue.Length == 2 ? temporaryDressupActionValue[1] : "Me";
        if (activeCharacter != null && activeCharacter.GetComponent<StoryCharacter>().name.Equals(whichActor))
        {
            if (GlobalVariables.characterTypeIsAnima2D)
            {
                activeCharacter.GetComponent<StoryCharacter>().SetupHairForCharacter(temporaryDressupActionValue[0]);
            }
            else
            {
                activeCharacter.GetComponent<StoryCharacter>().SetupHairForCharacter_simple2D(temporaryDressupActionValue[0]);
            }
            SoundManager.Instance.Play_SuccessSound();
        }
        else
        {
            if (GlobalVariables.characterTypeIsAnima2D)
            {
                allCharactersHolder.Find("Character_" + whichActor).GetComponent<StoryCharacter>().SetupHairForCharacter(temporaryDressupActionValue[0]);
            }
            else
            {
                allCharactersHolder.Find("Character_" + whichActor).GetComponent<StoryCharacter>().SetupHairForCharacter_simple2D(temporaryDressupActionValue[0]);
            }
        }
    }

    //DressUp_All
    private void DressUpAllAction(string temporaryActionValue)
    {
        string[] temporaryDressupActionValue = temporaryActionValue.Split('_');
        string whichActor = temporaryDressupActionValue.Length == 2 ? temporaryDressupActionValue[1] : "Me";
        if (activeCharacter != null && activeCharacter.GetComponent<StoryCharacter>().name.Equals(whichActor))
        {
            if (GlobalVariables.characterTypeIsAnima2D)
            {
                activeCharacter.GetComponent<StoryCharacter>().SetupOutfitForCharacter(temporaryDressupActionValue[0]);
                activeCharacter.GetComponent<StoryCharacter>().SetupHairForCharacter(temporaryDressupActionValue[0]);
            }
            else
            {
                activeCharacter.GetComponent<StoryCharacter>().SetupOutfitForCharacter_simple2D(temporaryDressupActionValue[0]);
                activeCharacter.GetComponent<StoryCharacter>().SetupHairForCharacter_simple2D(temporaryDressupActionValue[0]);
            }
            SoundManager.Instance.Play_SuccessSound();
        }
        else
        {
            if (GlobalVariables.characterTypeIsAnima2D)
            {
                allCharactersHolder.Find("Character_" + whichActor).GetComponent<StoryCharacter>().SetupOutfitForCharacter(temporaryDressupActionValue[0]);
                allCharactersHolder.Find("Character_" + whichActor).GetComponent<StoryCharacter>().SetupHairForCharacter(temporaryDressupActionValue[0]);
            }
            else
            {
                allCharactersHolder.Find("Character_" + whichActor).GetComponent<StoryCharacter>().SetupOutfitForCharacter_simple2D(temporaryDressupActionValue[0]);
                allCharactersHolder.Find("Character_" + whichActor).GetComponent<StoryCharacter>().SetupHairForCharacter_simple2D(temporaryDressupActionValue[0]);
            }
        }
    }

    //MemoryStart action
    private void MemoryStartAction(string temporaryActionValue = "")
    {
        if (Camera.main.GetComponent<Grayscale>() != null)
        {
            Camera.main.GetComponent<Grayscale>().enabled = true;
            PlayerPrefs.SetInt("MemoryActive", 1);
            PlayerPrefs.Save();
            Invoke("CheckAndExecuteAction", 0.05f);
        }
    }

    //MemoryEnd action
    private void MemoryEndAction(string temporaryActionValue = "")
    {
        if (Camera.main.GetComponent<Grayscale>() != null)
        {
            Camera.main.GetComponent<Grayscale>().enabled = false;
            PlayerPrefs.DeleteKey("MemoryActive");
            PlayerPrefs.Save();
            Invoke("CheckAndExecuteAction", 0.05f);
        }
    }

    //Sms Hide name
    private void HiddenSmsAction(string temporaryActionValue = "")
    {
        Debug.Log("HIDDEN SMS 1");
        if (!smsActive)
        {
            Debug.Log("HIDDEN SMS 2");
            if (activeCharacter != null)
            {
                Debug.Log("HIDDEN SMS 3");
                if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
                {
                    Debug.Log("HIDDEN SMS 4");
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0);
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0);
                }
                activeCharacter.gameObject.SetActive(false);
                activeCharacter.SetParent(allCharactersHolder);
            }
            Debug.Log("HIDDEN SMS 5");
            activeCharacter = allCharactersHolder.Find("Character_SMS");

            mustClickToContinueActivity = true;
            smsActive = true;
            characterSetWithAction = true;
            textObjectOverridenWithAction = true;
            animateCharacterSMS = false;

            firstSMStype = 1;
            SoundManager.Instance.Play_SmsSound();
            stackOfPriorities.Add((int)ActionPriorities.Sms);
        }
        else
        {
            Debug.Log("HIDDEN SMS 6");
            waitForAnimateSMStexting = true; //Ovo mi trba da se zna kad se animira text
            characterSetWithAction = true;

            if (!activeCharacter.GetComponent<StoryCharacter>().name.Equals(temporaryLineForVariousPurposes.actor) && !activeCharacter.GetComponent<StoryCharacter>().name.Equals("SMS"))
            {
                Debug.Log("HIDDEN SMS 7");
                animateCharacterSMS = true;
            }
            else
            {
                Debug.Log("HIDDEN SMS 8");
                animateCharacterSMS = false;
            }

            activeCharacter.GetComponent<StoryCharacter>().name = temporaryLineForVariousPurposes.actor;
        }
        Debug.Log("HIDDEN SMS 9");
        if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumbHidden") != null)
        {
            activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumbHidden").GetComponent<Image>().enabled = true;
        }
        hiddenSMSactive = true;
    }

    /// <summary>
    /// Called when a priority action finishes. It removes the first recorded priority; if the next
    /// one differs, it runs queued steps in order while the following priorities match each other.
    /// Example "MomentEnd#ChangeBg_x#Selfie" records [0, 2, 4]: the first call runs ChangeBg and
    /// the next call runs Selfie; then SelfieDone drops the line step and releases the rest. When
    /// the next priority equals the removed one, nothing is released.
    /// </summary>
    public void CheckAndExecuteAction()
    {
        Debug.Log("CHECK AND EXECUTE ACTIONS: stack of priorities: " + stackOfPriorities.Count);
        if (stackOfPriorities.Count > 0) //IF THERE ARE PRIORITIES, EXECUTE THEM, BASED ON THEIR PRIORITY NAME!!!
        {
            Debug.Log("CHECK AND EXECUTE ACTIONS: 1 usao ovde: action stack: " + actionStack.Count);
            prioritiesStackLastValue = stackOfPriorities[0];
            stackOfPriorities.RemoveAt(0);
            Debug.Log("IZBACIO SAM: " + prioritiesStackLastValue);

            for (int i = 0; i < actionStack.Count; i++)
            {
                Debug.Log("AKCIJA [i] JE: " + actionStack[i].Method.Name);
            }

            if (stackOfPriorities.Count > 0 && prioritiesStackLastValue != stackOfPriorities[0])
            {
                int executedCount = 0;
                do
                {
                    // Each run of equal priorities releases one more queued step, so actions
                    // recorded with the same priority start together.
                    if (actionStack.Count > 0)
                    {
                        Debug.Log("IZVRSAVAM AKCIJU!!!!: " + actionStack[0].Method.Name);
                        Debug.Log("parameter stack: " + parameterStack[0]);
                        ActionDelegate tempMethod = actionStack[0];
                        actionStack.RemoveAt(0);
                        string tempParameter = parameterStack[0];
                        parameterStack.RemoveAt(0);
                        // Both leave the queue before it runs, so an action that releases the rest
                        // itself (ChangeBg to the shown background) runs them with their values. A
                        // queued action that itself adds to the queue appends behind them.
                        tempMethod(tempParameter);
                        executedCount++;
                    }
                }
                while (stackOfPriorities.Count > executedCount && stackOfPriorities[executedCount - 1] == stackOfPriorities[executedCount]);
            }
            else if (stackOfPriorities.Count == 0)
            {
                Debug.Log("DA LI NA NEKU FORU STVARNO UDJE OVDE: koliko akcija: " + actionStack.Count);
                if (actionStack.Count > 0)
                {
                    for (int i = 0; i < actionStack.Count; i++)
                    {
                        Debug.Log("AKCKIJA: " + actionStack[i].Method.Name + ", s parametar: " + parameterStack[i]);
                        actionStack[i](parameterStack[i]);
                    }
                    while (actionStack.Count > 0)
                    {
                        actionStack.RemoveAt(0);
                        parameterStack.RemoveAt(0);
                    }
                }
            }
        }
        else //IF THERE ARE NO PRIORITIES, EXECUTE AS THEY CAME, IF THERE ARE ANY AND CLEAR THE LIST
        {
            Debug.Log("PRIORITIES 0, Acatios stakck: " + actionStack.Count);
            if (actionStack.Count > 0)
            {
                for (int j = 0; j < actionStack.Count; j++)
                {
                    actionStack[j](parameterStack[j]);
                }
                while (actionStack.Count > 0)
                {
                    actionStack.RemoveAt(0);
                    parameterStack.RemoveAt(0);
                }
            }
        }
    }

    /// <summary>
    /// Member order sets the Animator's Emotion integer: neutral is 0 and happy is 8.
    /// </summary>
    private enum ListOfEmotions { neutral, confused, angry, annoyed, sad, smirking, worried, surprised, happy }

    /// <summary>
    /// Saved as ints by SavePrefsStoryItem: Left 0, Right 1, Middle 2.
    /// </summary>
    private enum Positions { Left, Right, Middle }

    #endregion
}
