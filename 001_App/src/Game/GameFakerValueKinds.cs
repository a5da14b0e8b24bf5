/*
 * Classifies GameFakerValueKind values: the three FAKE kinds count as fake, and IsOriginal is
 * simply the negation, so any other kind counts as original.
 */
using Common.Ext;

namespace Game {
    public static class GameFakerValueKinds {
        public static bool IsFake(this GameFakerValueKind valueKind) => valueKind == GameFakerValueKind.FAKE || valueKind == GameFakerValueKind.SIMILAR_FAKE || valueKind == GameFakerValueKind.VERY_SIMILAR_FAKE;
        public static bool IsOriginal(this GameFakerValueKind valueKind) => !valueKind.IsFake();
    }
}
