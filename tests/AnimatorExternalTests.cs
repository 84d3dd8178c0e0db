/*
 * Checks, through xUnit tests, that components sent Awake load their controller and avatar from
 * the files under Resources and share one object per resource until the last user's OnDestroy. The
 * constructor clears the static pool and writes the bundle files, and Dispose puts the platform
 * back. Each test builds components through the Awake helper, then compares objects with
 * Assert.Same or Assert.NotSame to see whether a load came from the pool or was fresh.
 */
using System;
using System.IO;
using UMono;
using UnityEngine;
using Xunit;

// The pool and the platform are static, so every test stays in this one class and starts clean.
public class AnimatorExternalTests : IDisposable
{
    public AnimatorExternalTests()
    {
        // Without this, entries left by an earlier test would decide whether a later load is
        // shared or new.
        AnimatorExternal.CleanAll();
        Directory.CreateDirectory("Resources");
        // Bundle text is "<type> <name>", so the two controller files differ only in name, which
        // is how the platform test tells which one was read.
        File.WriteAllText("Resources/hero_Android.bytes", "RuntimeAnimatorController hero");
        File.WriteAllText("Resources/hero_iPhone.bytes", "RuntimeAnimatorController heroApple");
        File.WriteAllText("Resources/heroAvatar_Android.bytes", "Avatar heroAvatar");
    }

    public void Dispose()
    {
        // Puts back the stub's default, so a test that sets an Apple platform cannot change which
        // file the next test reads.
        Application.platform = RuntimePlatform.LinuxPlayer;
    }

    // Plays the engine: creates the component with its fields and sends Awake.
    private static AnimatorExternal Awake(string controllerRes, string avatarRes = null)
    {
        var component = new AnimatorExternal { animator = new Animator(), controllerRes = controllerRes, avatarRes = avatarRes };
        component.SendMessage("Awake");
        return component;
    }

    [Fact]
    public void AwakeSharesTheAndroidController()
    {
        var first = Awake("hero");
        Assert.Equal("hero", first.animator.runtimeAnimatorController.name);
        // Same resource name, so the second Awake must get the very object the first one got.
        Assert.Same(first.animator.runtimeAnimatorController, Awake("hero").animator.runtimeAnimatorController);
    }

    [Fact]
    public void AwakeSharesTheAndroidAvatar()
    {
        var first = Awake(null, "heroAvatar");
        Assert.Equal("heroAvatar", first.animator.avatar.name);
        Assert.Same(first.animator.avatar, Awake(null, "heroAvatar").animator.avatar);
    }

    [Fact]
    public void OnDestroyDropsTheEntryAfterTheLastUser()
    {
        var first = Awake("hero", "heroAvatar");
        var second = Awake("hero", "heroAvatar");
        first.SendMessage("OnDestroy");
        // A component with no animator loaded nothing, so its OnDestroy must not release second's user.
        var idle = new AnimatorExternal { controllerRes = "hero", avatarRes = "heroAvatar" };
        idle.SendMessage("Awake");
        idle.SendMessage("OnDestroy");
        var third = Awake("hero", "heroAvatar");
        // third shares second's object, so neither first's OnDestroy nor the idle one emptied the
        // entry while second still used it.
        Assert.Same(second.animator.runtimeAnimatorController, third.animator.runtimeAnimatorController);
        Assert.Same(second.animator.avatar, third.animator.avatar);

        second.SendMessage("OnDestroy");
        third.SendMessage("OnDestroy");
        var fourth = Awake("hero", "heroAvatar");
        // Once every user is gone, loading the same name builds a new object.
        Assert.NotSame(third.animator.runtimeAnimatorController, fourth.animator.runtimeAnimatorController);
        Assert.NotSame(third.animator.avatar, fourth.animator.avatar);
    }

    [Fact]
    public void UnsharedLoadsAreFreshAndLeaveThePoolAlone()
    {
        // With false, the full file name, platform suffix included, is loaded outside the pool.
        var loose = AnimatorExternal.LoadController("hero_Android", false);
        var shared = Awake("hero");
        Assert.NotSame(loose, shared.animator.runtimeAnimatorController);
        Assert.NotSame(shared.animator.runtimeAnimatorController, AnimatorExternal.LoadController("hero_Android", false));
        Assert.NotSame(AnimatorExternal.LoadAvatar("heroAvatar_Android", false), AnimatorExternal.LoadAvatar("heroAvatar_Android", false));

        shared.SendMessage("OnDestroy");
        Assert.NotSame(shared.animator.runtimeAnimatorController, Awake("hero").animator.runtimeAnimatorController);
        // A controller bundle asked for as an avatar must give null.
        Assert.Null(AnimatorExternal.LoadAvatarDirect("hero_Android"));
    }

    [Fact]
    public void CleanAllStartsOverAndLetsEarlierComponentsGo()
    {
        var before = Awake("hero", "heroAvatar");
        AnimatorExternal.CleanAll();
        var after = Awake("hero", "heroAvatar");
        // before's object came from the pool CleanAll dropped, so its OnDestroy must not count
        // against the pool after uses.
        before.SendMessage("OnDestroy");
        Assert.NotSame(before.animator.runtimeAnimatorController, after.animator.runtimeAnimatorController);
        Assert.NotSame(before.animator.avatar, after.animator.avatar);
        // before's OnDestroy must not release after's user.
        var later = Awake("hero", "heroAvatar");
        Assert.Same(after.animator.runtimeAnimatorController, later.animator.runtimeAnimatorController);
        Assert.Same(after.animator.avatar, later.animator.avatar);
    }

    [Fact]
    public void ApplePlatformsReadTheIPhoneBundle()
    {
        foreach (var platform in new[] { RuntimePlatform.IPhonePlayer, RuntimePlatform.OSXEditor, RuntimePlatform.OSXPlayer })
        {
            Application.platform = platform;
            // On each Apple platform, "hero" resolves to the iPhone file, whose name is heroApple.
            Assert.Equal("heroApple", Awake("hero").animator.runtimeAnimatorController.name);
        }
    }

    [Fact]
    public void EmptyControllerResLeavesTheControllerAsItWas()
    {
        var kept = new RuntimeAnimatorController();
        // An empty name must leave a controller that is already set in place.
        var component = new AnimatorExternal { animator = new Animator { runtimeAnimatorController = kept }, controllerRes = "" };
        component.SendMessage("Awake");
        Assert.Same(kept, component.animator.runtimeAnimatorController);
    }
}
