/*
 * A serializable UnityEvent passing a Collision2D, so its listeners can be assigned in the
 * Inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class GlassBottleCollisionEvent : UnityEvent<Collision2D>
{ }
