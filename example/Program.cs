// Plays the engine's part: creates the components with their fields, sends Awake, later OnDestroy.
using UMono;
using UnityEngine;
using static System.Console;

AnimatorExternal Start()
{
    var component = new AnimatorExternal { animator = new Animator(), controllerRes = args[0], avatarRes = args[1] };
    component.SendMessage("Awake");
    return component;
}

// Whether a component holds the same object as the first one, a newly loaded one, or none.
string Compare(Object first, Object other) => other == null ? "unset" : other == first ? "shared" : "new";

var first = Start();
var second = Start();
WriteLine($"controller: {first.animator.runtimeAnimatorController?.name ?? "unset"}, avatar: {first.animator.avatar?.name ?? "unset"}");
WriteLine($"second: controller {Compare(first.animator.runtimeAnimatorController, second.animator.runtimeAnimatorController)}, avatar {Compare(first.animator.avatar, second.animator.avatar)}");
first.SendMessage("OnDestroy");
second.SendMessage("OnDestroy");
var third = Start();
WriteLine($"third: controller {Compare(first.animator.runtimeAnimatorController, third.animator.runtimeAnimatorController)}, avatar {Compare(first.animator.avatar, third.animator.avatar)}");
