/*
 * Internal class with only an empty constructor; it holds no state.
 */
using System.Resources;
using DorveNo.Common.Resources;

namespace DorveNo.Common.Classes {
    class MyTranslatorManager {
        public MyTranslatorManager() {
        }
    }
}
