/*
 * Empty Unity property attribute that tags fields and holds no data.
 */
using UnityEngine;

namespace GameCommon {

public class DictAttribute : PropertyAttribute {}

}  // namespace GameCommon
