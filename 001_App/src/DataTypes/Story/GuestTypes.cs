/*
 * Maps guest types to life-form words and turns a collection of guest types into one rich-text
 * label. LifeFormsAsRichText removes duplicates, keeps only the types LifeFrom can name, builds a
 * "gm.life.form." key from each word, passes the key through T(), bolds the result and joins the
 * parts with " + ".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.DataTypes.Story
{
    public static class GuestTypes
    {
        public static string LifeFrom(StoryEvent.GuestType guestType)
        {
            switch (guestType)
            {
                case StoryEvent.GuestType.LIKE_BIO: return "Bio";
                case StoryEvent.GuestType.LIKE_ROBOT: return "Robotic";
                case StoryEvent.GuestType.LIKE_PARADOX: return "Paradoxical";
                case StoryEvent.GuestType.MONSTER: return "Monstrous";
                case StoryEvent.GuestType.PARASITE: return "Parasitical";
                case StoryEvent.GuestType.ALIEN: return "Alien";

                // Any guest type without a case here returns null, and LifeFormsAsRichText drops
                // those nulls.
                default: return null;
            }
        }

        public static string LifeFormsAsRichText(IEnumerable<StoryEvent.GuestType> guestTypes)
        {
            // Example: {ALIEN, MONSTER, ALIEN} becomes "Alien", "Monstrous", which gives the keys
            // gm.life.form.alien and gm.life.form.monstrous.
            string[] types = guestTypes.Distinct().Select(LifeFrom).Where(it => it != null).ToArray();
            // An empty input, or one with only unmapped types, returns an empty string instead of
            // an empty join.
            if (types.Length == 0) return "";
            return types.Select(it => $"gm.life.form.{it.ToLower()}".T()).Select(RichTexts.Bolded).JoinToString(" + ");
        }
    }
}
