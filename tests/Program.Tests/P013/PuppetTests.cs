using System.Reflection;
using Interact.Ergonomics;
using Interact.Ergonomics.Puppet;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Human;
using UnityEngine;
using Xunit;

namespace Program.Tests.P013
{
    // L3: the puppet manikin shows one representation at a time and puts all its bones in the puppet's collision group alone.
    public class PuppetTests : World
    {
        static void Set(object target, string field, object value) =>
            typeof(ManikinManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

        static PuppetManikinManager Puppet(out GameObject avatar, out MeshRenderer boneMesh, out XdeRigidBody bone)
        {
            var puppet = new GameObject("puppet").AddComponent<PuppetManikinManager>();
            avatar = new GameObject("avatar");
            var body = new GameObject("body").AddComponent<XdeFullBody>();
            body.transform.SetParent(puppet.transform, false);
            bone = GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<XdeRigidBody>();
            bone.gameObject.AddComponent<XdeMeshCollider>();
            bone.transform.SetParent(body.transform, false);
            boneMesh = bone.GetComponent<MeshRenderer>();
            Set(puppet, "m_avatar", avatar);
            Set(puppet, "m_body", body);
            return puppet;
        }

        [Fact]
        public void InTheEditorShowOnlySwitchesBetweenManikinAndAvatar()
        {
            var puppet = Puppet(out var avatar, out var boneMesh, out _);
            puppet.ShowOnly(ManikinManager.AvatarModes.HUMAN);
            Assert.True(avatar.activeSelf);
            Assert.False(boneMesh.enabled);
            puppet.ShowOnly(ManikinManager.AvatarModes.ERGO);
            Assert.False(avatar.activeSelf);
            Assert.True(boneMesh.enabled);
        }

        [Fact]
        public void SetCollisionGroupLeavesEachBoneInThePuppetGroupOnly()
        {
            var puppet = Puppet(out _, out _, out var bone);
            var old = ScriptableObject.CreateInstance<XdeCollisionGroup>();
            var group = ScriptableObject.CreateInstance<XdeCollisionGroup>();
            bone.collisionGroups.Add(old);
            puppet.SetCollisionGroup(group);
            Assert.Equal(new[] { group }, bone.collisionGroups);
        }
    }
}
