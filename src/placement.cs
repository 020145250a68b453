// The tags that pick the placement forms of Module1.@new, one namespace each as the compiler made them.
namespace f { internal struct __clr_placement_new_t { } }
namespace o { internal struct __clr_placement_new_t { } }
namespace q { internal struct __clr_placement_new_t { } }
namespace r { internal struct __clr_placement_new_t { } }
namespace v { internal struct __clr_placement_new_t { } }
namespace y { internal struct __clr_placement_new_t { } }
namespace c { internal struct __clr_placement_new_t { } }
namespace aa { internal struct __clr_placement_new_t { } }
namespace ai { internal struct __clr_placement_new_t { } }
namespace aj { internal struct __clr_placement_new_t { } }
namespace al { internal struct __clr_placement_new_t { } }
namespace am { internal struct __clr_placement_new_t { } }
namespace ar { internal struct __clr_placement_new_t { } }
namespace av { internal struct __clr_placement_new_t { } }
namespace ba { internal struct __clr_placement_new_t { } }
namespace b { internal struct __clr_placement_new_t { } }
