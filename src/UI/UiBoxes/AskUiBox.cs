/*
 * Confirmation dialog that queues prompts. The first prompt is shown at once, later ones wait, and
 * closing the current prompt either reveals the next one or deactivates the box when none remain.
 * The three queues hold one entry per prompt and stay in step, and their front entries are always
 * the prompt on screen.
 */
using Assets.Scripts.UI.UiBoxes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.UiBoxes
{
    public class AskUiBox : UiBoxBase
    {
        public Text tipText;

        readonly Queue<string> tipQueue = new Queue<string>();
        readonly Queue<Action> sureQueue = new Queue<Action>();
        readonly Queue<Action> cancelQueue = new Queue<Action>();

        Action sureAction;
        Action cancelAction;

        /// <summary>
        /// Only fills the display when nothing is queued; otherwise the new prompt waits behind the
        /// current one. It does not activate the box, so callers push AskUi first.
        /// </summary>
        public void SetSureTip(string tip, Action sure, Action cancel)
        {
            if (tipQueue.Count == 0)
            {
                tipText.text = tip;
            }
            if (sureQueue.Count == 0)
            {
                sureAction = sure;
            }
            if (cancelQueue.Count == 0)
            {
                cancelAction = cancel;
            }
            tipQueue.Enqueue(tip);
            sureQueue.Enqueue(sure);
            cancelQueue.Enqueue(cancel);
        }

        public void OnSureButtonClick()
        {
            // The action runs before HideBox. If it queues another prompt, that prompt lands
            // behind the current one and appears once the current one is dequeued.
            if (sureAction != null) sureAction();
            HideBox();
        }

        public void OnCancelButtonClick()
        {
            if (cancelAction != null) cancelAction();
            HideBox();
        }

        /// <summary>
        /// Does not call the base. It must only run while a prompt is queued, because Dequeue on an
        /// empty queue throws.
        /// </summary>
        public override void HideBox()
        {
            tipQueue.Dequeue();
            sureQueue.Dequeue();
            cancelQueue.Dequeue();
            if (tipQueue.Count == 0 && sureQueue.Count == 0)
            {
                gameObject.SetActive(false);
            }
            else
            {
                tipText.text = tipQueue.Peek();
                sureAction = sureQueue.Peek();
                cancelAction = cancelQueue.Peek();
            }
        }
    }
}
