using System;
using System.Collections.Generic;

/// <summary>
/// UI Configuration Switcher.
/// 
/// This facilitates animated transitions between common sets of UI elements
/// to handle yet another UI state-management tricks.
/// </summary>
public class UIConfigurationSwitcher
{
    /// <summary>
    /// Configuration.
    /// </summary>
    private struct Configuration
    {
        public System.Action<System.Action> showFunc;
        public System.Action<System.Action> hideFunc;

        public Configuration(System.Action<System.Action> toShow,
                             System.Action<System.Action> toHide)
        {
            showFunc = toShow;
            hideFunc = toHide;
        }
    }

    /// <summary>
    /// The configurations.
    /// </summary>
    private List<Configuration> configurations = 
        new List<Configuration>();

    /// <summary>
    /// The index of the current configuration (-1 for None).
    /// </summary>
    private int currentConfiguration = -1;

    /// <summary>
    /// The index of the desired configuration (-1 for None).
    /// </summary>
    private int desiredConfiguration = -1;
    
    /// <summary>
    /// True when transitioning from one configuration to another.
    /// </summary>
    private bool inTransition = false;

    /// <summary>
    /// Gets a value indicating whether this
    /// <see cref="UIConfigurationSwitcher"/> is in transition.
    /// </summary>
    /// <value><c>true</c> if in transition; otherwise, <c>false</c>.</value>
    public bool InTransition 
    { 
        get { return inTransition; } 
    }

    /// <summary>
    /// Gets the index of the desired configuration.
    /// </summary>
    /// <value>The configuration.</value>
    public int configuration 
    { 
        get { return desiredConfiguration;  }
    }

    /// <summary>
    /// If true will stop any transition that is in process.
    /// </summary>
    private bool stopAllTransitions;

    /// <summary>
    /// Adds a new configuration.
    /// </summary>
    /// <param name="toShow">Method that takes block to call when done showing the configuration.</param>
    /// <param name="toHide">Method that takes a block to call when done hiding the configuration.</param>
    /// <returns>The index of the configuration.</returns>
    public int AddConfiguration(System.Action<System.Action> enter, 
                            System.Action<System.Action> exit)
    {
        int result = configurations.Count;
        configurations.Add(new Configuration(enter, exit));

        return result;
    }

    /// <summary>
    /// Switches to the configuration.
    /// </summary>
    /// <param name="configuration">The configuration to switch to.</param>
    public void SwitchToConfiguration(int configuration)
    {
        stopAllTransitions = false;

        desiredConfiguration = configuration;
        if (configuration != currentConfiguration && inTransition == false)
        {
            PerformTransition();
        }
    }

    /// <summary>
    /// If the animation is currently transitioning, it ill attempt to stop
    /// the transition.
    /// </summary>
    public void StopAllTransitions()
    {
        stopAllTransitions = true;
    }

    /// <summary>
    /// Performs the transition if necessary.
    /// </summary>
    private void PerformTransition()
    {
        if (stopAllTransitions)
        {
            desiredConfiguration = currentConfiguration;
        }

        if (desiredConfiguration != currentConfiguration)
        {
            inTransition = true;

            if (currentConfiguration >= 0)
            {
                Configuration configuration = 
                    configurations[currentConfiguration];
                configuration.hideFunc(() =>
                {
                    currentConfiguration = -1;
                    PerformTransition();
                });
            }
            else
            {
                int targetConfiguration = desiredConfiguration;
                configurations[targetConfiguration].showFunc(() =>
                {
                    currentConfiguration = targetConfiguration;
                    PerformTransition();
                });
            }
        }
        else
        {
            inTransition = false;
        }
    }
}
