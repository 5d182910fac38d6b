/*
 * Draws an editor button that runs an asynchronous Task<bool> action and reports its result to the
 * console. The static running task is shared by every instance, so at most one action runs at a
 * time across all buttons. OnGui must be called on each GUI pass: it draws the button, starts the
 * action, and polls for completion. While the action runs, ExecuteContinuations is hooked into
 * EditorApplication.update and invokes the current synchronization context's non-public Exec
 * method to process queued continuations.
 */
using UnityEngine;
using UnityEditor;
using System.Threading.Tasks;
using System;
using System.Reflection;
using System.Threading;

using XdeEditor.Core;

namespace XdeEditor {

public class EditorAsyncCommand
{
    /// <summary>
    /// Static, so every EditorAsyncCommand instance sees and blocks on the same running action.
    /// </summary>
    static Task<bool> running;
    Func<Task<bool>> action;
    
    /// <summary>
    /// The wrapper is built only on the first call and captures that call's target and f. Later
    /// calls with other arguments do not replace it.
    /// </summary>
    private void init(UnityEngine.Object target, Func<Task<bool>> f)
    {
        if (action == null)
        {
            action = async () =>
            {
                bool result = false;

                // Subscribing before the await lets continuations posted to the main-thread
                // context run on editor updates while the action is pending.
                EditorApplication.update += ExecuteContinuations;

                try {

                    // execute task asynchronously without blocking main thread
                    result = await f();

                    //finalize
                    EditorApplication.update -= ExecuteContinuations;
                }
                catch (Exception excp) {
                    // finalize
                    EditorApplication.update -= ExecuteContinuations;

                    // Unsubscribing happens on both paths, and rethrowing leaves the task faulted
                    // so OnGui reports it. SetDirty below runs only on success.
                    throw excp;
                }

                // unity specific
                if (target != null)
                {
                    EditorUtility.SetDirty(target);
                }
                return result;
            };
        }
    }
	
	public void OnGui (UnityEngine.Object target, string label, Func<Task<bool>> f) 
    {
        this.OnGui(target, new GUIContent(label), f);      
	}

    public void OnGui(UnityEngine.Object target, GUIContent buttonLabel, Func<Task<bool>> f)
    {
        this.init(target, f);

        // The button is disabled while physics is active or while any action is running.
        EditorGUI.BeginDisabledGroup(XdeSceneInspector.IsPhysicActive || running != null);
        if (GUILayout.Button(buttonLabel))
        {
            if (running == null)
            {
                running = action();
            }
        }
        EditorGUI.EndDisabledGroup();

        if (running != null)
        {
            if (running.IsCompleted || running.IsFaulted)
            {
                // The || order below means Result is read only after a task has run to completion,
                // never on a faulted or cancelled one.
                if (running.Status == TaskStatus.RanToCompletion && running.Result == true)
                {
                    Debug.Log("action completed");
                }

                if (running.IsFaulted || running.IsCanceled || running.Result == false)
                {
                    if (running.Exception != null)
                    {
                        Debug.LogError("Editor action faulted, error=" + running.Exception.Message);

                        foreach(var e in running.Exception.InnerExceptions) {
                            Debug.LogError(e.Message);
                        }
                    }
                    else
                    {
                        Debug.LogError("Editor action failed");
                    }
                }

                // job done
                running = null;
            }
        }
    }

    /// <summary>
    /// Skips while in or entering play mode. Otherwise it looks up Exec once by reflection on the
    /// current context's type and caches it in _execMethod. If no such method exists, it does
    /// nothing.
    /// </summary>
    private static void ExecuteContinuations()
    {
        // hack to not execute continuations when we are in/entering play mode
        // since we do not want editor code to run at this time, 
        // for instance it will crash Editor UI, etc.
        if (EditorApplication.isPlayingOrWillChangePlaymode)
            return;


        var sync = SynchronizationContext.Current;

		// the 'Exec' method is to be executed on unity main loop.
		if (_execMethod == null)
        {
            _execMethod = sync.GetType().GetMethod(
                "Exec",
                BindingFlags.NonPublic | BindingFlags.Instance
            );
        }

        if (_execMethod != null)
        {
            _execMethod.Invoke(sync, null);
        }
	}

    static MethodInfo _execMethod;
}

} // namespace
