/*
 * After a delay, replaces this object with copies of the configured table items placed at its
 * position. It links the copies to one another, destroys itself and then hands the copies to
 * OnCrafted. The delay is either the length of the current animation or the fixed duration.
 */
using UnityEngine;
using System;
using Common.Ext;
using App.BehaviourX.Table;

namespace App {
  public class TableItemCrafting: MonoBehaviour {

    [SerializeField]
    private bool craftingDurationByAnimator = true;

    [SerializeField]
    private float craftingDuration = 2f;

    [SerializeField]
    private TableItem[] craftedItems;

    public Action<TableItem[]> OnCrafted;

    private void Start() {
      // Uses the length of layer 0's current state, so an Animator must be on this object at Start
      // when the flag is set.
      var duration = craftingDurationByAnimator
        ? GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).length
        : craftingDuration
      ;
      StartCoroutine(Utils.SetTimeout(() => {
        var result = new TableItem[craftedItems.Length];
        for (int idx = 0; idx < craftedItems.Length; idx++) {
          var position = transform.position;
          result[idx] = Instantiate(
            craftedItems[idx], 
            position, 
            Quaternion.identity
          );
          result[idx].transform.position = position;
          result[idx].SendToFront();
        }
        // Every copy gets a reference to every copy, itself included.
        for (int idx = 0; idx < craftedItems.Length; idx++) {
          for (int iidx = 0; iidx < craftedItems.Length; iidx++) {
            result[idx].AddReference(result[iidx]);
          }
        }
        Destroy(gameObject);
        OnCrafted?.Invoke(result);
      }, duration));
    }
  }
}
