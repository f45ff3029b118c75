/// <summary>
/// Parameterless void delegate type; its handlers receive no arguments when it is invoked.
/// </summary>
public delegate void IntroAnimationEndedDelegate();
