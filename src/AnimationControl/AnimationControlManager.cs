/*
 * Keeps one shared registry of running animations and steps them once per frame. AnimationControl
 * objects are queued by Add and Remove and merged into the live list at the start of Update.
 * Callers can therefore add or remove while another control is updating without changing the list
 * being walked. AnimationChain objects go through a similar queue, update and prune cycle, but
 * under locks, so chains can be queued from other threads; removals queued during a frame take
 * effect after that frame's chain updates.
 */
using System.Collections.Generic;

namespace GUIEngine.AnimationControl {
    public class AnimationControlManager {
        private static AnimationControlManager _manager = new AnimationControlManager();
        public static AnimationControlManager Instance {
            get { return _manager; }
        }
        private List<AnimationControl> _allanimationControl = new List<AnimationControl>();
        private List<AnimationControl> _tempremove = new List<AnimationControl>();
        private List<AnimationControl> _tempadd = new List<AnimationControl>();
        private List<AnimationChain> _chainedAnimations = new List<AnimationChain>();
        private List<AnimationChain> _removedChainedAnimations = new List<AnimationChain>();
        private List<AnimationChain> _addedChainedAnimations = new List<AnimationChain>();

        /// <summary>
        /// Pending adds are applied before pending removes, so a control added and then removed
        /// between two frames never runs. Only controls whose Enable is true are stepped.
        /// </summary>
        public void Update(float deltatime) {
            foreach(AnimationControl ac in _tempadd) {
                _allanimationControl.Add(ac);
            }
            _tempadd.Clear();
            foreach(AnimationControl ac in _tempremove) {
                _allanimationControl.Remove(ac);
            }
            _tempremove.Clear();
            foreach(AnimationControl ac in _allanimationControl) {
                if(ac.Enable) {
                    ac.Update(deltatime);
                }
            }
            // The chain list lock is held for the whole merge, update and prune pass, so a StopAll
            // from another thread waits until the pass is finished.
            lock(_chainedAnimations) {
                lock(_addedChainedAnimations) {
                    foreach(var t in _addedChainedAnimations) {
                        _chainedAnimations.Add(t);
                    }
                    _addedChainedAnimations.Clear();
                }
                foreach(var t in _chainedAnimations) {
                    t.Update(deltatime);
                }
                lock(_removedChainedAnimations) {
                    foreach (var t in _removedChainedAnimations)
                    {
                        _chainedAnimations.Remove(t);
                    }
                    _removedChainedAnimations.Clear();
                }
            }
        }

        public void StopAll() {
            lock(_chainedAnimations){
                _chainedAnimations.Clear();
                lock(_addedChainedAnimations) {
                    _addedChainedAnimations.Clear();
                }
            }
        }

        public void Add(AnimationControl ac) {
            _tempadd.Add(ac);
        }

        /// <summary>
        /// Disabling at once means that a call made while Update is walking the list makes later
        /// parts of that pass skip the control. It leaves the list at the start of the next Update.
        /// </summary>
        public void Remove(AnimationControl ac) {
            ac.Enable = false;
            _tempremove.Add(ac);
        }

        public void Add(AnimationChain chain) {
            lock(_addedChainedAnimations) {
                _addedChainedAnimations.Add(chain);
            }
        }

        public void Remove(AnimationChain chain) {
            lock(_removedChainedAnimations) {
                _removedChainedAnimations.Add(chain);
            }
        }
    }
}
