/*
 * Defines the event argument types passed with control notifications. Three of them carry data: a
 * message with title and text, a list of copied nodes, and a single edited node. The evaluation,
 * selection and change types carry no data. All data is set in constructors and is read-only from
 * outside.
 */
using Mice.Nodes;
using System;
using System.Collections.Generic;


namespace Mice.Controls
{
    class MessageEventArgs : EventArgs
    {
        public string Title { get; private set; }
        public string Text { get; private set; }

        public MessageEventArgs(string title, string text)
        {
            Title = title;
            Text = text;
        }
    }

    class CopyEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the list that was passed in, not a copy, so later changes by the sender show
        /// through.
        /// </summary>
        public List<Node> CopiedNodes { get; private set; }

        public CopyEventArgs(List<Node> nodes)
        {
            CopiedNodes = nodes;
        }
    }

    class EditEventArgs : EventArgs
    {
        public Node Node { get; private set; }

        public EditEventArgs(Node node)
        {
            Node = node;
        }
    }

    class EvaluationEventArgs : EventArgs
    {
        public EvaluationEventArgs()
        {

        }
    }

    class SelectionEventArgs : EventArgs
    {
        public SelectionEventArgs()
        {

        }
    }

    class ChangeEventArgs : EventArgs
    {
        public ChangeEventArgs()
        {

        }
    }
}
