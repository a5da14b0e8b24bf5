/*
 * Consumes GameBlockLevelEffect components and turns each one into a pooled visual. For each
 * component it finds the configured entry with the same StoryResource and takes the first view
 * whose range holds the value. It places the pooled prefab at the component's position and starts
 * tweens according to the entry's feature flags. The component is then removed from its entity.
 * Views go back to their pool from sprite-animator completion callbacks or, for looping entries,
 * from a timer after a random lifetime.
 */
using System;
using App.DataTypes.Story;
using App.Game.World.Component;
using App.View;
using Common;
using Common.Ext;
using Common.GFX;
using Common.Types;
using Common.Unity;
using DG.Tweening;
using UnityEngine;

namespace App.Game.World.System
{
	[CreateAssetMenu(fileName = "GameStationBlockLevelEffectSystem", menuName = "GameWorld/System/GameStationBlockLevelEffectSystem")]
	public class GameStationBlockLevelEffectSystem : GameWorldSystem
	{
		[SerializeField]
		private GameBlockLevelEffectSystemResource[] resources = Array.Empty<GameBlockLevelEffectSystemResource>();

		/// <summary>
		/// Objects are pooled per prefab. Every release here passes the same prefab that was used
		/// to instantiate the object.
		/// </summary>
		private readonly GamePrefabObjectPools viewPools = new GamePrefabObjectPools(collectionCheck: true, 10, 10000);

		protected override void Tick(GameWorld gameWorld)
		{
			// With no entries configured, Tick does not iterate, so the components stay on their
			// entities.
			if (resources != null && resources.Length != 0)
			{
				gameWorld.EachComponent<GameBlockLevelEffect>(EachOne);
			}
		}

		private bool EachOne(GameBlockLevelEffect component, GameWorldEntity entity)
		{
			GameBlockLevelEffectSystemResource effectSystemResource = null;
			StoryResource resource = component.Resource;
			int value = component.Value;
			{
				foreach (GameBlockLevelEffectSystemResource entry in resources)
				{
					if (resource == entry.Resource)
					{
						effectSystemResource = entry;
						break;
					}
				}
			}
			// A component whose resource has no matching entry is dropped without a visual.
			if (effectSystemResource == null)
			{
				entity.RemoveAndDestroyIfEmpty(component);
				return true;
			}
			GameBlockLevelEffectSystemView[] views = effectSystemResource.Views;
			foreach (GameBlockLevelEffectSystemView view in views)
			{
				// A value outside every view range produces no visual, but the component is still
				// removed after the loop.
				if (!view.Value.Contains(value))
				{
					continue;
				}
				// AfterFirstInstantiate is passed as a hook to the pool. The delegate clears the
				// sprite and reapplies MaxSpriteAlpha to the renderer colour, so a reused object
				// does not keep an old frame or a faded alpha.
				GameObject obj = viewPools.Instantiate(view.Prefab, AfterFirstInstantiate, delegate(GameObject o)
				{
					if (o.TryGetComponent<SpriteRenderer>(out var renderer))
					{
						renderer.sprite = null;
						renderer.color = renderer.color.WithAlpha(effectSystemResource.MaxSpriteAlpha);
					}
				});
				Transform objTransform = obj.transform;
				objTransform.position = component.Position;
				GameBlockLevelEffectSystemResourceFeatures features = effectSystemResource.Features;
				bool loop = features.Loop;
				if (features.Shake)
				{
					// The shake loops forever and is stopped only by the DOKill on the transform
					// at release.
					objTransform.DOShakePosition(0.2f, new Vector3(0.15f, 0.15f), 1, 180f, false, false).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
				}
				if (features.FadeIn && obj.TryGetComponent<SpriteRenderer>(out var fadeInRenderer))
				{
					// A fade to 0 played inverted, so the alpha rises from 0 to the current value
					// over 0.25 s.
					fadeInRenderer.DOFade(0f, 0.25f).SetInverted().SetEase(Ease.Linear);
				}
				if (features.RandomMove)
				{
					// Infinite incremental loops keep moving the object by the same 3-unit step in
					// one random direction every 3 seconds.
					Vector2 normalized = UnityEngine.Random.insideUnitCircle.normalized;
					Vector2 targetPosition = (Vector2)component.Position + normalized * 3f;
					objTransform.DOMove(targetPosition, 3f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental)
						.OnComplete(delegate
						{
							objTransform.position = targetPosition;
						});
				}
				if (obj.TryGetComponent<ProcedureSpriteAnimator>(out var animator))
				{
					// Non-looping entries play the animation once and release the object when it
					// ends. Looping entries keep animating and rely on the lifetime timer instead.
					animator.Once = !loop;
					if (features.FadeIn && obj.TryGetComponent<SpriteRenderer>(out var spriteRenderer))
					{
						animator.Play(delegate
						{
							// Completing and killing any running fade-in first keeps it from
							// competing with this fade-out.
							spriteRenderer.DOComplete();
							spriteRenderer.DOKill();
							spriteRenderer.DOFade(0f, 0.25f).SetEase(Ease.Linear).OnComplete(delegate
							{
								objTransform.DOKill();
								viewPools.Release(view.Prefab, obj);
							});
						});
					}
					else
					{
						animator.Play(delegate
						{
							objTransform.DOKill();
							viewPools.Release(view.Prefab, obj);
						});
					}
				}
				// Non-looping entries stop here, and their release depends on the animator
				// callback set above.
				if (!loop)
				{
					break;
				}
				// A looping view lives one random LifeTime draw, for example 1.2 s within the
				// default 1 to 1.5. It then fades over 0.25 s if FadeOut is set, and is released
				// back to the pool.
				GM.AfterSeconds(effectSystemResource.LifeTime.GetRandom(), delegate
				{
					if (features.FadeOut && obj.TryGetComponent<SpriteRenderer>(out var fadeOutRenderer))
					{
						fadeOutRenderer.DOComplete();
						fadeOutRenderer.DOKill();
						fadeOutRenderer.DOFade(0f, 0.25f).SetEase(Ease.Linear).OnComplete(delegate
						{
							objTransform.DOKill();
							viewPools.Release(view.Prefab, obj);
						});
					}
					else
					{
						objTransform.DOKill();
						viewPools.Release(view.Prefab, obj);
					}
				});
				break;
			}
			entity.RemoveAndDestroyIfEmpty(component);
			return true;
		}

		/// <summary>
		/// Makes the animator wait for an explicit Play instead of starting by itself, sets it to a
		/// single pass, and ensures a UniverseProcedureSpriteAnimatorEffector is present.
		/// </summary>
		private void AfterFirstInstantiate(GameObject effectView)
		{
			if (effectView.TryGetComponent<ProcedureSpriteAnimator>(out var component))
			{
				component.PlayOnStart = false;
				component.Once = true;
				effectView.GetComponentOrCreate<UniverseProcedureSpriteAnimatorEffector>();
			}
		}
	}
}
