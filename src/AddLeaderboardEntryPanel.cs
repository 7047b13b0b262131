/*
 * Drives the form that posts a finished run to the online leaderboard. Enabling the panel clears
 * the error text, pre-fills the name from the Steam persona when Steam is initialised, caps the
 * name at 10 characters and installs a validator that disabling removes. Submit locks the listed
 * controls and sends score.Score with name, points and time as metadata. On success it plays a
 * sound, reloads the leaderboard view and fires onSubmitSuccessful. On any exception it fires
 * onSubmitFailed and shows the exception message.
 */
using System;
using System.Linq;
using Jam;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AddLeaderboardEntryPanel : MonoBehaviour
{
    public GameScore score;

    [Header("References")]
    [SerializeField]
    private TMP_InputField displayName;
    [SerializeField]
    private TextMeshProUGUI errorMessage;
    [SerializeField]
    private LeaderboardScreen leaderboard;
    [Tooltip("These items will be disabled while Unity Communicates with the Cloud")]
    [SerializeField]
    private Selectable[] interactables;

    [Header("Audio")]
    [SerializeField]
    private SfxEvent leaderboardEntrySuccessSfx;

    [Header("Events")]
    public UnityEvent onSubmitSuccessful;
    public UnityEvent onSubmitFailed;
    public UnityEvent onCancelled;
    
    void OnEnable()
    {
        // Clear any error messages
        if (errorMessage)
        {
            errorMessage.text = "";
        }

        // Pre-fill name from Steam profile
        if (SteamManager.Initialized && displayName != null)
        {
            string steamName = Steamworks.SteamFriends.GetPersonaName();
            if (!string.IsNullOrEmpty(steamName))
            {
                displayName.text = steamName;
            }
        }

        // Enforce 10 char limit and no multi-character input per frame
        if (displayName != null)
        {
            displayName.characterLimit = 10;
            displayName.onValidateInput = ValidateNoMultiCharInput;
        }
    }

    void OnDisable()
    {
        if (displayName != null)
        {
            displayName.onValidateInput = null;
        }
    }

    int _lastValidateFrame = -1;
    int _charsAddedThisFrame = 0;

    /// <summary>
    /// Returning '\0' makes the input field drop the character. A character other than a letter,
    /// digit, space, hyphen or underscore is dropped before the counter runs, so it does not use up
    /// the frame's one allowed character.
    /// </summary>
    private char ValidateNoMultiCharInput(string text, int charIndex, char addedChar)
    {
        // Only allow letters, digits, spaces, hyphens, underscores
        if (!char.IsLetterOrDigit(addedChar) && addedChar != ' ' && addedChar != '-' && addedChar != '_')
        {
            return '\0';
        }

        // Track chars added this frame to block multi-char input (IME garbage)
        int currentFrame = Time.frameCount;
        // The count restarts whenever the frame changes, so pasting "ab" in one frame keeps 'a'
        // and drops 'b'.
        if (currentFrame != _lastValidateFrame)
        {
            _charsAddedThisFrame = 0;
            _lastValidateFrame = currentFrame;
        }
        _charsAddedThisFrame++;

        // Block more than 1 character per frame
        if (_charsAddedThisFrame > 1)
        {
            return '\0';
        }

        return addedChar;
    }

    public async void Submit()
    {
        interactables.ToList().ForEach(x => x.interactable = false);

        try
        {
            await Leaderboard.Add(score.Score, new LeaderboardEntryMetadata()
            {
                name = displayName.text,
                points = score.points,
                time = score.time
            });
            
            if (leaderboardEntrySuccessSfx != null)
            {
                AudioManager.Instance.Play(leaderboardEntrySuccessSfx);
            }
            
            leaderboard.ReloadTasks();
            onSubmitSuccessful.Invoke();
        } 
        catch (Exception ex)
        {
            onSubmitFailed.Invoke();
            
            if (errorMessage)
            {
                errorMessage.text = ex.Message;
            }
        }
        
        // This runs after both the success path and the failure path, so the controls unlock
        // however the submit ends.
        interactables.ToList().ForEach(x => x.interactable = true);
    }

    public void Cancel()
    {
        onCancelled.Invoke();
    }
}
