/*
 * Maps incident code strings to incident implementation types and instantiates them. The lookup
 * scans a fixed list of types for a GameIncidentInfo attribute whose Code matches. The result is
 * memoised per code, including misses. Create ties the lookup to construction by passing the
 * GameIncident context to the type's constructor.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;

namespace App.Game.Incident
{
    public static class IncidentImpls
    {     
        static readonly List<Type> All;
        /// <summary>
        /// Stores null for codes that matched nothing, so repeated unknown codes skip the
        /// reflection scan.
        /// </summary>
        static readonly IDictionary<string, Type> cache;
         
        static IncidentImpls()
        {
            All = new()
            {
                typeof(Impl.StrikeOnStationIncidentImpl),
                typeof(Impl.NewFlightIncidentImpl),
                typeof(Impl.VisitWithTraitIncidentImpl),
                typeof(Impl.GameOverFiredIncidentImpl),

                typeof(Impl.Support.InspectorVisitWhenManyIncorrectsInCabinIncidentImpl),
                typeof(Impl.Support.ChiefScientistHintNeedResearchingIncidentImpl)
            };

            cache = new Dictionary<string, Type>();
        }

        /// <summary>
        /// Clears the static cache at subsystem registration, so nothing survives between play
        /// sessions when Unity's domain reload is disabled.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ReloadDomain() => cache.Clear();
 
        static Type FindImpl(string code)
        {
            if (string.IsNullOrWhiteSpace(code))            
                return null; 

            if (cache.TryGetValue(code, out Type cached))
                return cached; 

            foreach (var type in All)
            {
                var info = type.GetCustomAttribute<GameIncidentInfo>();
                // Types without the attribute yield null info and never match.
                if (info?.Code == code)
                {
                    IncidentImpls.cache[code] = type;
                    return type;
                }
            }

            IncidentImpls.cache[code] = null;
            return null;
        }

        public static GameIncidentInfo[] GetAllInfo()
        {
            return All
                .Select(type => type.GetCustomAttribute<GameIncidentInfo>())
                .Where(info => info != null)
                .ToArray();                
        }

        public static Impl.AbstractIncidentImpl Create(string code, GameIncident context)
        {
            var type = FindImpl(code);
            if (type == null) return null;

            // Requires a public constructor accepting the context; otherwise Activator throws.
            return (Impl.AbstractIncidentImpl) Activator.CreateInstance(type, context);
        }
    }
}
