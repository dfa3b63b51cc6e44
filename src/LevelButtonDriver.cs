/*
 * Sets up one level button. The button is hidden when the level has no definition. Otherwise it
 * shows the header, the stars and a sticker for the first block the level unlocks, and it decides
 * whether the character appears on it. The character celebrates on the current level. Otherwise it
 * appears on the first zero-star level after the current one, or on the first zero-star level
 * anywhere in the chapter if none follows. Once a sticker is shown, repeating invokes keep
 * flipping and wiggling it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using TMPro;

public class LevelButtonDriver : MonoBehaviour 
{
	public Image Star1Image = null;
	public Image Star2Image = null;

	public Sprite CompleteSprite = null;
	public Sprite IncompleteSprite = null;

	public Image StickerBodyImage = null;
	public Image StickerBorderImage = null;

	public Image UnlockImage = null;

	public Animator CharacterAnim = null;

	public Sprite QuestionSprite = null;

	public TextMeshProUGUI HeaderText = null;

	private bool m_StickerBackVisible = false;

	public void Init( int level, bool showCelebration = true )
	{
		LevelDefinition levelDef;
		if( Globals.Instance.ProgressMgr.GetLevelDefinition( level, out levelDef ) == false )
		{
			gameObject.SetActive( false );
			return;
		}

		// A hidden second star is never filled, because the check below needs it active in the
		// hierarchy.
		if( ProgressManager.StarsPerLevel( Globals.Instance.ProgressMgr.CurrentChapter ) < 2 )
		{
			Star2Image.gameObject.SetActive( false );
		}

		HeaderText.text = HeaderText.text + " " + level;

		// Headers fade in staggered by level number; for example, level 5 starts after 0.3 s.
		LeanTween.value( HeaderText.gameObject, (float f) => { HeaderText.alpha = f; }, 0f, 1f, 0.2f ).setDelay( 0.06f * level );

		int starsObtained = Globals.Instance.ProgressMgr.GetLevelStarsObtained( level );

		if( starsObtained > 0 )
		{
			Star1Image.sprite = CompleteSprite;
			Star1Image.preserveAspect = true;
		}

		if( starsObtained > 1 && ( Star2Image.gameObject.activeInHierarchy == true ) )
		{
			Star2Image.sprite = CompleteSprite;
			Star2Image.preserveAspect = true;
		}

		// Only the first block this level unlocks decides the sticker; an empty list hides the
		// sticker entirely.
		List<BlockDefinition> unlockBlocks = Globals.Instance.TutorialMgr.BlockUnlockedForLevel( Globals.Instance.ProgressMgr.CurrentChapter, level, true );

		if( unlockBlocks.Count == 0 )
		{
			StickerBodyImage.gameObject.SetActive( false );
		}
		else
		{
			BlockType block = unlockBlocks[0].Type;

			StickerBodyImage.color = Globals.Instance.ProgressMgr.StickerColourForLevel( Globals.Instance.ProgressMgr.CurrentChapter, level );

			StickerBorderImage.color = Globals.Instance.BlockMgr.GetTierColourForBlock( block );
			StickerBodyImage.rectTransform.rotation = Quaternion.Euler( 0f, 0f, UnityEngine.Random.Range( -20f, 20f ) );

			// A block marked with a hidden sticker shows a question mark until that block is
			// unlocked.
			if( ( unlockBlocks[0].HiddenSticker == true ) && ( Globals.Instance.TutorialMgr.IsBlockUnlocked( unlockBlocks[0].Type ) == false ) )
			{
				UnlockImage.sprite = QuestionSprite;
			}
			else
			{
				UnlockImage.sprite = Globals.Instance.BlockMgr.BlockTemplates[block].GetComponent<BlockDriver>().Icon;
			}

			// Each delay and interval is drawn separately, 12 to 20 s, so stickers on different
			// buttons fall out of step.
			InvokeRepeating( "SwapStickerSprite", 12f + UnityEngine.Random.Range( 0f, 8f ), 12f + UnityEngine.Random.Range( 0f, 8f ) );
			InvokeRepeating( "WiggleSticker", 8f + UnityEngine.Random.Range( 0f, 6f ), 8f + UnityEngine.Random.Range( 0f, 6f ) );
		}

		bool active = false;

		if( level == Globals.Instance.ProgressMgr.CurrentLevel )
		{
			// The character fades in after 0.9 s, is triggered to celebrate once the fade ends,
			// and fades out starting at 3.4 s.
			LeanTween.alpha( CharacterAnim.gameObject, 1f, 0.3f ).setDelay( 0.9f ).setOnComplete( () => { CharacterAnim.SetTrigger( "Celebrate" ); } );
			LeanTween.alpha( CharacterAnim.gameObject, 0f, 0.3f ).setDelay( 3.4f );

			active = true;
		}
		else if( Globals.Instance.ProgressMgr.CurrentLevel != 0 )
		{
			int firstIncomplete = -1;
			int firstIncompleteReverse = -1;

			// A single pass skips the current level and finds two things: the first zero-star
			// level after it, and the first zero-star level anywhere. It stops once both are
			// found. For example, with current level 3 and zero stars on levels 2 and 5, the
			// results are 5 and 2, so level 5 animates.
			for( int l = 1; l <= Globals.Instance.ProgressMgr.LevelsInChapter(); ++l )
			{
				if( l == Globals.Instance.ProgressMgr.CurrentLevel )
				{
					continue;
				}

				if( ( firstIncomplete == -1 ) && ( Globals.Instance.ProgressMgr.GetLevelStarsObtained( l ) == 0 ) && ( l > Globals.Instance.ProgressMgr.CurrentLevel ) )
				{
					firstIncomplete = l;
				}

				if( ( firstIncompleteReverse == -1 ) && ( Globals.Instance.ProgressMgr.GetLevelStarsObtained( l ) == 0 ) )
				{
					firstIncompleteReverse = l;
				}

				if( ( firstIncomplete != -1 ) && ( firstIncompleteReverse != -1 ) )
				{
					break;
				}
			}

			bool shouldAnimate = false;

			if( ( firstIncomplete != -1 ) && ( firstIncomplete == level ) )
			{
				shouldAnimate = true;
			}
			else if( ( firstIncomplete == -1 ) && (firstIncompleteReverse != -1) && ( firstIncompleteReverse == level ) )
			{
				shouldAnimate = true;
			}

			if( shouldAnimate == true )
			{
				active = true;

				// The sprite starts fully transparent before the Appear trigger fires 0.6 s later.
				CharacterAnim.gameObject.GetComponent<SpriteRenderer>().color = new Color( 1f, 1f, 1f, 0f );

				LeanTween.delayedCall( 0.6f, () =>
				                       {
										CharacterAnim.SetTrigger( "Appear" );
									} );
			}
		}

		CharacterAnim.gameObject.SetActive( active );
	}

	private void SwapStickerSprite()
	{
		if( m_StickerBackVisible == false )
		{
			// When the flag is about to turn true, one extra call is scheduled 2 s later to turn
			// it false again. That extra call schedules nothing further.
			Invoke( "SwapStickerSprite", 2f );
		}

		m_StickerBackVisible = !m_StickerBackVisible;
	}

	private void WiggleSticker()
	{
		// Five 0.1 s rotation tweens, each starting 0.1 s after the previous one, make a 0.5 s
		// wiggle that alternates direction.
		LeanTween.rotate( StickerBodyImage.rectTransform, 8f, 0.1f );
		LeanTween.rotate( StickerBodyImage.rectTransform, -16f, 0.1f ).setDelay( 0.1f );
		LeanTween.rotate( StickerBodyImage.rectTransform, 16f, 0.1f ).setDelay( 0.2f );
		LeanTween.rotate( StickerBodyImage.rectTransform, -16f, 0.1f ).setDelay( 0.3f );
		LeanTween.rotate( StickerBodyImage.rectTransform, 8f, 0.1f ).setDelay( 0.4f );
	}
}
