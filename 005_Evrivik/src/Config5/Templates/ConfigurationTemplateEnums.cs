namespace Evrivik.Config5.Templates
{
    /// <summary>The kind of a template list, which says what its templates show and how they find their values.</summary>
    public enum ConfigurationTemplateListType
    {
        /// <summary>Parameter instances of any object of the configurations.</summary>
        Configuration,
        /// <summary>One template per configuration item (definition type, section and item address).</summary>
        Items,
        /// <summary>Data point values of a device.</summary>
        Monitoring,
        /// <summary>Parameter instances, as Configuration, for any device type.</summary>
        Universal,
        /// <summary>Application templates, linked by append-file controls.</summary>
        Application
    }

    /// <summary>Where a template control puts the caption of its parameter or data point.</summary>
    public enum LabelParameterRelation
    {
        None,
        LabelAboveParameter,
        LabelBeforeParameter
    }

    /// <summary>How a link or append-file control shows itself.</summary>
    public enum LinkControlStyle
    {
        Link,
        Button,
        FlatButton
    }

    /// <summary>The part of a design panel the mouse holds: its middle (a move) or an edge or corner (a resize).</summary>
    public enum ResizePosition
    {
        None,
        Center,
        N,
        NE,
        E,
        SE,
        S,
        SW,
        W,
        NW
    }

    /// <summary>The cursor direction of a move (All) or resize of a design panel.</summary>
    public enum ResizeDirection
    {
        None,
        All,
        NS,
        WE,
        NESW,
        NWSE
    }

    public delegate void ConfValueEventHandler(object sender, ConfValueEventArgs e);

    public delegate void CustomValueEventHandler(object sender, CustomValueEventArgs e);

    public delegate void TechnologyCommandRequestEventHandler(object sender, TechnologyCommandRequestEventArgs e);

    public delegate void TemplateLinkEventHandler(object sender, TemplateLinkEventArgs e);
}
