/*
 * Tracks which entry of a notifying dictionary scores highest against the current value of another
 * setting, and exposes that entry's value as a read-only setting. The caller's scorer supplies the
 * scores. EvaluateAll does a full scan, while the dictionary and dependency handlers either
 * re-scan or test only the touched entry against the cached leader score. The upstream hooks and
 * the cached key, value and score are kept only while internalHooked is set; otherwise Value
 * re-scans on every read. Listeners hear of a change only when the leading value differs by
 * Equals.
 */
using System;
using Velletra.Base.Math;

namespace Velletra.Base.Settings
{
    public class NotifyDictionarySelectorSettingDynamic<S, K, T> : IReadonlySetting<T>
    {
        private IReadonlyNotifyDictionary<K, T> internalDictionary;
        private IReadonlySetting<S> dependsUpon;
        private Func<S, K, T, float?> scorer;
        private T ifNotPresent;
        /// <summary>
        /// Gates attaching and detaching the upstream handlers; while it is set, the cached fields
        /// below are kept current and Value reads them instead of scanning.
        /// </summary>
        private readonly CountedBool internalHooked = new CountedBool();

        private K cachedKey;
        private T cachedValue;
        private float cachedScore;


        public NotifyDictionarySelectorSettingDynamic(IReadonlyNotifyDictionary<K, T> internalDictionary,
            IReadonlySetting<S> dependsUpon, Func<S, K, T, float?> scorer, T ifNotPresent)
        {
            this.internalDictionary = internalDictionary;
            this.dependsUpon = dependsUpon;
            this.ifNotPresent = ifNotPresent;
            this.scorer = scorer;
        }

        /// <summary>
        /// Scans every entry and keeps the first one with the strictly highest score, skipping null
        /// scores; because the running best starts at 0, only positive scores can win. Example:
        /// scores -1, 0.5, 0.5 pick the first 0.5 entry, and scores that are all at or below 0
        /// return the default key, ifNotPresent and 0.
        /// </summary>
        private Tuple<K, T, float> EvaluateAll()
        {
            K winningKey = default;
            T victorVal = ifNotPresent;
            float victorScore = 0;
            foreach (var kvp in internalDictionary)
            {
                var tgtScore = scorer(dependsUpon.Value, kvp.Key, kvp.Value);
                if (tgtScore.HasValue && tgtScore.Value > victorScore)
                {
                    victorVal = kvp.Value;
                    winningKey = kvp.Key;
                    victorScore = tgtScore.Value;
                }
            }

            return Tuple.Create(winningKey, victorVal, victorScore);
        }

        private event SettingChangeEvent<T> internalChangedEvent;

        public event SettingChangeEvent<T> ChangedEvent
        {
            add
            {
                internalChangedEvent += value;
                
                // The cache is warmed right after hooking so the incremental handlers have a
                // leader score to compare against.
                if (internalHooked.Set())
                {
                    internalDictionary.ItemChangedEvent += InternalDictionaryOnItemChangedEvent;
                    internalDictionary.ItemAddedEvent += InternalDictionaryOnItemAddedEvent;
                    internalDictionary.ItemRemovedEvent += InternalDictionaryOnItemRemovedEvent;
                    dependsUpon.ChangedEvent += DependsUponOnChangedEvent;
                    //warm-up
                    var init = EvaluateAll();
                    cachedKey = init.Item1;
                    cachedScore = init.Item3;
                    cachedValue = init.Item2;
                }
            }
            remove
            {
                internalChangedEvent -= value;
                
                // Handlers are detached when Unset says so; the cached fields keep their last
                // values, but Value stops reading them once the flag is cleared.
                if (internalHooked.Unset())
                {
                    internalDictionary.ItemChangedEvent -= InternalDictionaryOnItemChangedEvent;
                    internalDictionary.ItemAddedEvent -= InternalDictionaryOnItemAddedEvent;
                    internalDictionary.ItemRemovedEvent -= InternalDictionaryOnItemRemovedEvent;
                    dependsUpon.ChangedEvent -= DependsUponOnChangedEvent;
                }
            }
        }

        private void DependsUponOnChangedEvent(S newvalue, S oldvalue)
        {
            HandleGlobalChange();
        }

        /// <summary>
        /// Only the added entry is scored, and it takes the lead only if strictly above the cached
        /// score, so with no leader (cached score 0) it still needs a positive score.
        /// </summary>
        private void InternalDictionaryOnItemAddedEvent(K k, T v)
        {
            //fast update-- the added value may exceed our current leader
            var newscore = scorer(dependsUpon.Value, k, v);
            if (newscore.HasValue && newscore.Value > cachedScore)
                HandleImprovedScore(Tuple.Create(k, v, newscore.Value));
        }

        private void InternalDictionaryOnItemRemovedEvent(K k, T v)
        {
            //most difficult operation- if we remove the current leader we need to urgently reevaluate everything
            if (object.Equals(k, cachedKey))
                HandleGlobalChange();
        }

        private void InternalDictionaryOnItemChangedEvent(K k, T v, T o)
        {
            //if the leader changed, now we might need to find the new victor
            if (object.Equals(k, cachedKey))
            {
                HandleGlobalChange();
                return;
            }

            //otherwise, it seems fair to assert we can map over the score and find out if we ought to improve it
            var newscore = scorer(dependsUpon.Value, k, v);
            if (newscore.HasValue && newscore.Value > cachedScore)
                HandleImprovedScore(Tuple.Create(k, v, newscore.Value));
        }

        private void HandleGlobalChange()
        {
            var res = EvaluateAll();
            HandleImprovedScore(res);
        }

        /// <summary>
        /// Key and score are always overwritten, but ChangedEvent fires only when the value differs
        /// by Equals, passing the new value and then the old one.
        /// </summary>
        private void HandleImprovedScore(Tuple<K, T, float> tuple)
        {
            cachedKey = tuple.Item1;
            cachedScore = tuple.Item3;

            var oldval = cachedValue;
            cachedValue = tuple.Item2;
            if (!Equals(oldval, cachedValue))
            {
                internalChangedEvent?.Invoke(tuple.Item2, oldval);
            }
        }

        /// <summary>
        /// Without hooks nothing is cached, so each read pays a full scan.
        /// </summary>
        public T Value => internalHooked.IsSet ? cachedValue : EvaluateAll().Item2;

        public string Identifier { get; set; }
    }
}
