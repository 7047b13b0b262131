using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using PrimeTween;

namespace Jam
{
    /// <summary>
    /// Singleton manager for character dialogue lines displayed in the sidebar stack.
    /// Supports stacked dialogue slots with fade and slide animations.
    /// </summary>
    public class DialogueUIManager : MonoBehaviour
    {
        #region Serialized Fields

        /// <summary>
        /// Each clip is matched by reference with List.Find, so if one clip is listed twice only
        /// the first entry's key is used.
        /// </summary>
        [Header("Dialogue Mapping")]
        [SerializeField]
        private List<DialogueMapping> dialogueMappings = new List<DialogueMapping>();

        [Header("References")]
        [SerializeField] private Transform dialoguePanelParent;

        /// <summary>
        /// Every dialogue line uses this hold time in seconds, counted after the text has loaded
        /// and the fade-in has started.
        /// </summary>
        [Header("Settings")]
        [SerializeField]
        private float defaultDisplayDuration = 3f;

        /// <summary>
        /// Lines that arrive while every slot is busy and the queue already holds this many entries
        /// are dropped without any log.
        /// </summary>
        [SerializeField]
        private int maxQueueSize = 10;

        [Header("Animation Settings")]
        [SerializeField]
        private float fadeInDuration = 0.3f;

        [SerializeField]
        private float slideInDuration = 0.4f;

        /// <summary>
        /// The line starts this many units above its resting anchored position and slides down into
        /// place.
        /// </summary>
        [SerializeField]
        private float slideInOffset = 50f; // Pixels to slide from

        [SerializeField]
        private float fadeOutDuration = 0.25f;

        [SerializeField]
        private float slideOutDuration = 0.3f;

        /// <summary>
        /// The exit goes down from wherever the slot is at that moment, so a slot that is still
        /// shifting leaves from part of the way along.
        /// </summary>
        [SerializeField]
        private float slideOutOffset = 30f; // Pixels to slide down when fading

        [SerializeField]
        private float shiftDuration = 0.4f;

        #endregion

        #region Private Fields

        /// <summary>
        /// Kept sorted by the resting Y of each slot, lowest first, so index 0 is the bottom slot
        /// and is filled first.
        /// </summary>
        private List<DialogueSlot> dialogueSlots = new List<DialogueSlot>();
        private Queue<DialogueEntry> dialogueQueue = new Queue<DialogueEntry>();
        private const string LOCALIZATION_TABLE = "Translations";

        #endregion

        #region Properties

        public static DialogueUIManager Instance { get; private set; }

        #endregion

        #region Unity Lifecycle

        /// <summary>
        /// A second manager removes its whole GameObject, including any slot children under it.
        /// </summary>
        private void Awake()
        {
            // Singleton pattern
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        private void Start()
        {
            InitializeSlots();
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Slots are found only by the substring "DialogueChild" in the object name, and inactive
        /// children count too.
        /// </summary>
        private void InitializeSlots()
        {
            if (dialoguePanelParent == null)
            {
                Debug.LogError("[DialogueUIManager] dialoguePanelParent is not assigned!");
                return;
            }

            // Find all DialogueChild CanvasGroups
            CanvasGroup[] children = dialoguePanelParent.GetComponentsInChildren<CanvasGroup>(true);

            foreach (var canvasGroup in children)
            {
                // Renaming a child so that it loses this substring removes it from the stack
                // without any warning.
                if (canvasGroup.gameObject.name.Contains("DialogueChild"))
                {
                    RectTransform rect = canvasGroup.GetComponent<RectTransform>();
                    TMPro.TextMeshProUGUI text = canvasGroup.GetComponentInChildren<TMPro.TextMeshProUGUI>();

                    if (rect == null || text == null)
                    {
                        Debug.LogWarning($"[DialogueUIManager] DialogueChild '{canvasGroup.gameObject.name}' missing RectTransform or TextMeshProUGUI!");
                        continue;
                    }

                    DialogueSlot slot = new DialogueSlot
                    {
                        canvasGroup = canvasGroup,
                        rectTransform = rect,
                        textComponent = text,
                        originalAnchoredPosition = rect.anchoredPosition,
                        isOccupied = false
                    };

                    // Start hidden
                    slot.canvasGroup.alpha = 0f;

                    // The resting position is recorded here; shifts hand these values round the
                    // slots, and every later slide goes back to the slot's stored value.
                    dialogueSlots.Add(slot);
                }
            }

            // Sort slots by Y position (ascending) for consistent ordering
            dialogueSlots = dialogueSlots.OrderBy(s => s.originalAnchoredPosition.y).ToList();

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Show dialogue for an audio clip using the mapping list.
        /// </summary>
        public void ShowDialogueForAudio(AudioClip audioClip)
        {
            if (audioClip == null) return;

            // Called before Start runs, there are no slots yet, so every line is queued and is
            // only shown once another line finishes.
            DialogueMapping mapping = dialogueMappings.Find(m => m.audioClip == audioClip);
            if (mapping == null || string.IsNullOrEmpty(mapping.localizationKey)) return;

            // Create entry with mapping data
            DialogueEntry entry = new DialogueEntry
            {
                localizationKey = mapping.localizationKey,
                displayDuration = defaultDisplayDuration
            };

            // Try to spawn the dialogue in an available slot
            DialogueSlot availableSlot = GetAvailableSlot();

            if (availableSlot != null)
            {
                StartCoroutine(ShowDialogueCoroutine(availableSlot, entry));
            }
            else
            {
                // All slots busy - queue if there is room
                if (dialogueQueue.Count < maxQueueSize)
                {
                    dialogueQueue.Enqueue(entry);
                }
            }
        }

        #endregion

        #region Private Methods

        private DialogueSlot GetAvailableSlot()
        {
            for (int i = 0; i < dialogueSlots.Count; i++)
            {
                if (!dialogueSlots[i].isOccupied)
                {
                    return dialogueSlots[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The slot is marked occupied before the text loads, so a second call in the same frame
        /// cannot take the same slot.
        /// </summary>
        private IEnumerator ShowDialogueCoroutine(DialogueSlot slot, DialogueEntry entry)
        {
            slot.isOccupied = true;
            slot.currentEntry = entry;

            // The hold time does not start until the string has resolved, so a slow table load
            // makes the line stay longer.
            yield return FetchLocalizedText(entry.localizationKey, slot.textComponent);

            AnimateSlotIn(slot);


            // Wait for display duration
            yield return new WaitForSeconds(entry.displayDuration);

            // Fade out and slide down. A slot with no current entry is leaving, and shifts pass
            // it by so that its slide-out tween completes.
            slot.currentEntry = null;
            AnimateSlotOut(slot, () =>
            {
                // The slot is released only when the slide-out tween completes.
                slot.isOccupied = false;
                
                // Clear text immediately to prevent old text from remaining visible
                slot.textComponent.text = string.Empty;
                
                // Shift remaining dialogues down
                ShiftDialoguesDown();
                // Only one queued entry is started per freed slot, which keeps the number of
                // active lines no higher than the number of slots.
                ProcessQueue();
            });
        }

        private IEnumerator FetchLocalizedText(string key, TMPro.TextMeshProUGUI textComponent)
        {
            var dbOp = LocalizationSettings.StringDatabase.GetLocalizedStringAsync(LOCALIZATION_TABLE, key);
            
            // A lookup that has already completed is handled right away, so cached strings appear
            // in the same frame with no yield.
            if (dbOp.IsDone)
            {
                if (dbOp.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                {
                    if (textComponent != null) textComponent.text = dbOp.Result;
                }
                else if (textComponent != null)
                {
                    textComponent.text = $"[Missing: {key}]";
                }
                // The handle is released on both paths after Result has been read, and Result is
                // not used after the release.
                dbOp.Release();
                yield break;
            }
            
            yield return dbOp;
            
            if (dbOp.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
            {
                if (textComponent != null) textComponent.text = dbOp.Result;
            }
            else if (textComponent != null)
            {
                textComponent.text = $"[Missing: {key}]";
            }
            
            dbOp.Release();
        }

        private void AnimateSlotIn(DialogueSlot slot)
        {
            // Calculate start position above the final position
            Vector2 endPosition = slot.originalAnchoredPosition;
            // For example, with a rest Y of 100 and an offset of 50, the line slides from 150 down
            // to 100.
            Vector2 startPosition = new Vector2(endPosition.x, endPosition.y + slideInOffset);
            
            slot.rectTransform.anchoredPosition = startPosition;
            slot.canvasGroup.alpha = 0f;

            // Kill existing tweens safely
            // PrimeTween's Tween struct has isAlive property
            if (slot.fadeTween.isAlive)
            {
                // Stopping the old tweens first keeps a leftover fade or move from fighting the
                // new one on the same CanvasGroup or RectTransform.
                slot.fadeTween.Stop();
            }
            
            if (slot.moveTween.isAlive)
            {
                slot.moveTween.Stop();
            }

            // Fade In Tween
            slot.fadeTween = Tween.Alpha(slot.canvasGroup, 1f, fadeInDuration, Ease.OutCubic);
            
            // Slide In Tween (Move into place)
            slot.moveTween = Tween.UIAnchoredPosition(slot.rectTransform, endPosition, slideInDuration, Ease.OutBack);
        }

        private void AnimateSlotOut(DialogueSlot slot, System.Action onComplete)
        {
            Vector2 endPosition = slot.rectTransform.anchoredPosition + new Vector2(0, -slideOutOffset);

            if (slot.fadeTween.isAlive) slot.fadeTween.Stop();
            if (slot.moveTween.isAlive) slot.moveTween.Stop();

            // Fade Out Tween
            slot.fadeTween = Tween.Alpha(slot.canvasGroup, 0f, fadeOutDuration, Ease.InCubic);
            
            // Slide Out Tween (Slide Down Slightly)
            slot.moveTween = Tween.UIAnchoredPosition(slot.rectTransform, endPosition, slideOutDuration, Ease.InCubic).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        /// <summary>
        /// Occupied slots are packed toward the lowest positions; for example, lines in slots 1 and
        /// 2 move to positions 0 and 1.
        /// </summary>
        private void ShiftDialoguesDown()
        {
            // Shift all occupied dialogues down to fill new space
            // Sort by original position to maintain order
            var occupiedSlots = dialogueSlots.Where(s => s.isOccupied && s.currentEntry != null).OrderBy(s => s.originalAnchoredPosition.y).ToList();
            var restingPositions = dialogueSlots.Select(s => s.originalAnchoredPosition).ToList();

            for (int i = 0; i < occupiedSlots.Count; i++)
            {
                var slot = occupiedSlots[i];
                // The packed slot takes the resting position it moves to (set below), and the
                // other slots take the positions above, so a new line fills the lowest free one.
                Vector2 targetPosition = GetSlotPositionByIndex(i);
                
                // Animate to new position
                AnimateSlotMove(slot, targetPosition);
            }

            dialogueSlots = occupiedSlots.Concat(dialogueSlots.Except(occupiedSlots)).ToList();
            for (int i = 0; i < dialogueSlots.Count; i++) dialogueSlots[i].originalAnchoredPosition = restingPositions[i];
        }

        private void AnimateSlotMove(DialogueSlot slot, Vector2 targetPosition)
        {
            if (slot.moveTween.isAlive) slot.moveTween.Stop();

            slot.moveTween = Tween.UIAnchoredPosition(slot.rectTransform, targetPosition, shiftDuration, Ease.OutCubic);
        }

        private Vector2 GetSlotPositionByIndex(int index)
        {
            if (index >= 0 && index < dialogueSlots.Count)
            {
                return dialogueSlots[index].originalAnchoredPosition;
            }
            // This only happens when the index is out of range, which cannot occur here because
            // the occupied count never exceeds the slot count.
            return Vector2.zero;
        }

        private void ProcessQueue()
        {
            if (dialogueQueue.Count > 0)
            {
                DialogueSlot availableSlot = GetAvailableSlot();
                if (availableSlot != null)
                {
                    DialogueEntry entry = dialogueQueue.Dequeue();
                    StartCoroutine(ShowDialogueCoroutine(availableSlot, entry));
                }
            }
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Coroutines stop with the object, but PrimeTween tweens run on their own and have to be
        /// stopped here.
        /// </summary>
        private void OnDestroy()
        {
            // Kill all PrimeTween animations
            foreach (var slot in dialogueSlots)
            {
                if (slot.fadeTween.isAlive) slot.fadeTween.Stop();
                if (slot.moveTween.isAlive) slot.moveTween.Stop();
            }

            dialogueQueue.Clear();
        }

        #endregion
    }


    public class DialogueSlot
    {
        public RectTransform rectTransform;
        public CanvasGroup canvasGroup;
        public TMPro.TextMeshProUGUI textComponent;
        public Vector2 originalAnchoredPosition;
        public bool isOccupied;
        public Tween fadeTween;
        public Tween moveTween;
        public DialogueEntry currentEntry;
    }

    /// <summary>
    /// Dialogue entry for the queue system.
    /// </summary>
    public class DialogueEntry
    {
        public string localizationKey;
        public float displayDuration;
    }

    /// <summary>
    /// Maps an AudioClip to its corresponding dialogue localization key.
    /// Used by DialogueUIManager to auto-show dialogue with audio.
    /// </summary>
    [System.Serializable]
    public class DialogueMapping
    {
        public AudioClip audioClip;
        
        public string localizationKey;
    }
}
