// Namespaces that the tab popups (RateReminderPopup, SupportPopup, PromotePopup, RewardBoxDrop)
// import but take nothing from. Declaring them lets those using directives resolve.
namespace Quavarel.Tabs { }
namespace Quavarel.TabPopup { }
